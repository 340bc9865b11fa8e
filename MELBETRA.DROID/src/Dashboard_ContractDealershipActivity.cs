/*
 * Shows a dealership screen. OnCreate inflates the layout, installs the top toolbar as the action
 * bar with an up arrow, and places one fragment in the container. The fragment is looked up by tag
 * first, so a recreated activity reuses the instance the fragment manager still holds.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using MELBETRA.PortableLibrary;
using Android.Content;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
	[Activity(Label = "")]
	public class Dashboard_ContractDealershipActivity : AppCompatActivity
	{
		#region Private

		Android.Support.V7.Widget.Toolbar _toolBar;

		Dashboard_ContractDealershipFragment _contractDealershipFragment;

		/// <summary>
		/// The same tag is used to add the fragment and to find it again, so the two uses must
		/// match.
		/// </summary>
		const string FRAGMENT_TAG = "CONTRACT_DEALERSHIP_FRAGMENT";

		#endregion


		#region Override Methods

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Dashboard_Dealership);

			SetToolbar();
			SetFragment();
		}

		/// <summary>
		/// Every menu item acts as back, not only the home arrow.
		/// </summary>
		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			OnBackPressed();
			return base.OnOptionsItemSelected(item);
		}

		#endregion

		#region Methods

		void SetToolbar()
		{
			_toolBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolBarTop);
			// If the layout has no toolbar, no action bar is set and no up arrow is shown.
			if (_toolBar != null)
			{
				SetSupportActionBar(_toolBar);
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			}
		}

		void SetFragment()
		{
			var fragmentManager = FragmentManager;
			// After a configuration change the fragment manager restores its fragments. Adding a
			// new one without this lookup would stack a second fragment in the container.
			_contractDealershipFragment = (Dashboard_ContractDealershipFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

			if (_contractDealershipFragment == null)
			{
				_contractDealershipFragment = new Dashboard_ContractDealershipFragment();
				// The instance is kept across activity recreation, so the lookup above finds it
				// again.
				_contractDealershipFragment.RetainInstance = true;
				fragmentManager.BeginTransaction().Add(Resource.Id.fragmentContainer, _contractDealershipFragment, FRAGMENT_TAG).Commit();
			}
		}

		#endregion
	}
}
