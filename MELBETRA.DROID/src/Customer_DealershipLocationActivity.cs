/*
 * Hosts the dealership location screen. After the layout is set, the toolbars are wired, a dealer
 * ID is read from the launching intent, and that ID is handed to a retained
 * Customer_DealershipLocationFragment. The intent can carry either a serialized Agreement under
 * AGREEMENT_XML or a plain DEALER_ID. Either one hides the bottom map toolbar.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using Android.Content;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
	[Activity(Label = "")]
	public class Customer_DealershipLocationActivity : AppCompatActivity
	{
		private Toolbar _toolBar;
		private Toolbar _bottomToolBar;

		private Customer_DealershipLocationFragment _dealershipLocationFragment;
		private int _dealerID;

		const string FRAGMENT_TAG = "DEALERSHIP_LOCATION_FRAGMENT";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Customer_DealershipLocationActivityLayout);
			// SetToolbar must run before SetDealerID, which hides _bottomToolBar, and SetDealerID
			// must run before SetFragment, which passes _dealerID to the new fragment.
			SetToolbar();
			SetDealerID();
			SetFragment();
		}

		#region OVERRIDES

		/// <summary>
		/// Every menu item, including the Up arrow enabled in SetToolbar, is treated as back
		/// navigation.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			OnBackPressed();
			return base.OnOptionsItemSelected(item);
		}

		#endregion

		private void SetDealerID()
		{
			// If deserialization throws, or the intent has neither extra, the ID stays 0; without
			// either extra the bottom toolbar also stays visible.
			_dealerID = 0;
			if (Intent.HasExtra("AGREEMENT_XML"))
			{
				Title = "My Dealership";
				_bottomToolBar.Visibility = ViewStates.Gone;
				string agreementXml = Intent.GetStringExtra("AGREEMENT_XML");
				XmlSerializer xs = new XmlSerializer(typeof(Agreement));
				Agreement agreement = new Agreement();
				try
				{
					XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
					using (XmlReader reader = XmlReader.Create(new StringReader(agreementXml), settings))
					{
						agreement = (Agreement)xs.Deserialize(reader);
					}
					_dealerID = agreement.Contract.DealerID;
				}
				catch (Exception)
				{
				}
			}
			else if(Intent.HasExtra("DEALER_ID"))
			{
				Title = string.Empty;
				_bottomToolBar.Visibility = ViewStates.Gone;
				_dealerID = Intent.GetIntExtra("DEALER_ID", 0);
			}
		}

		private void SetToolbar()
		{
			_toolBar = FindViewById<Toolbar>(Resource.Id.general_toolbar);
			_bottomToolBar = FindViewById<Toolbar>(Resource.Id.general_bottomToolbar);
			_bottomToolBar.FindViewById<Button>(Resource.Id.general_dealershipLocation_mapButton).Click += (d, e) => 
			{
				Intent intent = new Intent(this, typeof(Customer_DealershipLocatorActivity));
				StartActivity(intent);
			};
			if (_toolBar != null)
			{
				SetSupportActionBar(_toolBar);
				SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			}
		}

		private void SetFragment()
		{
			FragmentManager fragmentManager = FragmentManager;
			_dealershipLocationFragment = (Customer_DealershipLocationFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

			// A fragment found by tag after recreation is reused as it is, so the dealer ID read
			// this time is not passed to it again.
			if (_dealershipLocationFragment == null)
			{
				_dealershipLocationFragment = new Customer_DealershipLocationFragment(_dealerID);
				_dealershipLocationFragment.RetainInstance = true;
				fragmentManager.BeginTransaction().Add(Resource.Id.general_container, _dealershipLocationFragment, FRAGMENT_TAG).Commit();
			}
		}

	}
}
