/*
 * Hosts the maintenance card registration screen in a retained
 * Customer_PPMCard_RegistrationFragment. Whenever the user leaves through the back key or a
 * toolbar item, it returns the fragment agreement's SRP card number to the caller with Result.Ok.
 */
using System.Xml.Serialization;

using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using Android.App;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
	[Activity(Label = "My Maintenance Card", WindowSoftInputMode = SoftInput.AdjustPan)]
	public class Customer_PPMCard_RegistrationActivity : AppCompatActivity
	{
		private Toolbar _toolBar;
		private Customer_PPMCard_RegistrationFragment _registrationFragment;

		const string FRAGMENT_TAG = "PPMCARD_REGISTRATION_FRAGMENT";
		private const string SRPCARDNUMBER_TAG = "SRPCARDNUMBER_RESULT";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Customer_PPMCard_RegistrationActivityLayout);
			SetToolbar();
			SetFragment();
		}

		#region OVERRIDES

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			SetResultIntent();
			OnBackPressed();
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// The result is set before base.OnBackPressed finishes the activity, since a result set
		/// after finishing does not reach the caller.
		/// </summary>
		public override void OnBackPressed()
		{
			SetResultIntent();
			base.OnBackPressed();
		}

		#endregion

		private void SetToolbar()
		{
			_toolBar = FindViewById<Toolbar>(Resource.Id.general_toolbar);
			if (_toolBar != null)
			{
				SetSupportActionBar(_toolBar);
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			}
		}

		private void SetFragment()
		{
			FragmentManager fragmentManager = FragmentManager;
			_registrationFragment = (Customer_PPMCard_RegistrationFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

			// On recreation the retained fragment is found by its tag, so a second copy is not
			// added to the container.
			if (_registrationFragment == null)
			{
				_registrationFragment = new Customer_PPMCard_RegistrationFragment();
				_registrationFragment.RetainInstance = true;
				fragmentManager.BeginTransaction().Add(Resource.Id.general_container, _registrationFragment, FRAGMENT_TAG).Commit();
			}
		}

		/// <summary>
		/// The card number goes under SRPCARDNUMBER_RESULT. The value is read through
		/// _registrationFragment, so this depends on SetFragment having run in OnCreate.
		/// </summary>
		private void SetResultIntent()
		{
			Intent intent = new Intent();
			intent.PutExtra(SRPCARDNUMBER_TAG, _registrationFragment.Agreement.Contract.SRPCardNumber);
			SetResult(Result.Ok, intent);
		}
	}
}
