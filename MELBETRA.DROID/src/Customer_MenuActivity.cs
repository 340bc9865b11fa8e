using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using MELBETRA.PortableLibrary;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
	/// <summary>
	/// The customer's home: the PPM details of the agreement that matches the login extras, and an
	/// options menu to the maintenance card, the customer's dealership, the locator and log out.
	/// </summary>
	[Activity(Label = "")]
	public class Customer_MenuActivity : AppCompatActivity
	{
		private Customer_PPMDetailsFragment _detailsFragment;

		const string FRAGMENT_TAG = "PPM_DETAILS_FRAGMENT";
		private const int PPMCARD_REGISTRATION_REQUEST_CODE = 0;
		private const string SRPCARDNUMBER_TAG = "SRPCARDNUMBER_RESULT";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Customer_MenuActivityLayout);
			SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.general_toolbar));
			Title = string.Format("{0} {1}", Intent.GetStringExtra("FIRST_NAME"), Intent.GetStringExtra("LAST_NAME"));
			SetFragment();
			LinkCustomerLoginDevice();
		}

		#region OVERRIDES

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.Customer_MenuOptions, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.customerMenu_maintenanceCard:
					// Started for a result, as the details fragment does, so the card number comes
					// back to OnActivityResult.
					StartActivityForResult(GetAgreementIntent(typeof(Customer_PPMCard_RegistrationActivity)), PPMCARD_REGISTRATION_REQUEST_CODE);
					break;
				case Resource.Id.customerMenu_dealership:
					StartActivity(GetAgreementIntent(typeof(Customer_DealershipLocationActivity)));
					break;
				case Resource.Id.customerMenu_locator:
					StartActivity(new Intent(this, typeof(Customer_DealershipLocatorActivity)));
					break;
				case Resource.Id.customerMenu_logout:
					User.Instance.Logout();
					SharedPreferencesManager.DeleteCustomerLoginCredentials(this);
					Intent intent = new Intent(this, typeof(MainActivity));
					intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
					StartActivity(intent);
					break;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// The registration screen returns the card number; the agreement is then reloaded so the
		/// details show the card as registered.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode == PPMCARD_REGISTRATION_REQUEST_CODE && resultCode == Result.Ok && data != null)
			{
				Agreement agreement = _detailsFragment.Agreement;
				agreement.Contract.SRPCardNumber = data.GetStringExtra(SRPCARDNUMBER_TAG);
				_detailsFragment.UpdateAgreement(agreement);
			}
		}

		#endregion

		/// <summary>
		/// The server finds the customer's agreement from the login values, which go into the seed
		/// agreement: the last eight of the VIN, "first last" as the full name, and the ZIP code.
		/// </summary>
		private void SetFragment()
		{
			FragmentManager fragmentManager = FragmentManager;
			_detailsFragment = (Customer_PPMDetailsFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

			if (_detailsFragment == null)
			{
				Agreement agreement = new Agreement();
				agreement.Contract.VehicleVin = Intent.GetStringExtra("LAST_EIGHT_VIN");
				agreement.Customer.FullName = string.Format("{0} {1}", Intent.GetStringExtra("FIRST_NAME"), Intent.GetStringExtra("LAST_NAME"));
				agreement.Customer.Zip = Intent.GetStringExtra("ZIP_CODE");

				_detailsFragment = Customer_PPMDetailsFragment.NewInstance(agreement);
				_detailsFragment.RetainInstance = true;
				fragmentManager.BeginTransaction().Add(Resource.Id.general_container, _detailsFragment, FRAGMENT_TAG).Commit();
			}
		}

		/// <summary>
		/// Links the registered push device to the customer's login, as HomeFragment does for a client.
		/// </summary>
		private void LinkCustomerLoginDevice()
		{
			int pushDeviceID = ((App)Application).LoadPushDeviceCredentials().Item1;
			if (pushDeviceID != 0)
			{
				eBusinessManager.AddCustomerLoginDevice(User.Instance.LoginID, pushDeviceID);
			}
		}

		/// <summary>
		/// The agreement goes as XML text in "AGREEMENT_XML", read back with the same serializer.
		/// </summary>
		private Intent GetAgreementIntent(Type activityType)
		{
			XmlSerializer xs = new XmlSerializer(typeof(Agreement));
			string xml;
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter xw = XmlWriter.Create(sw))
				{
					xs.Serialize(xw, _detailsFragment.Agreement);
				}
				xml = sw.ToString();
			}
			Intent intent = new Intent(this, activityType);
			intent.PutExtra("AGREEMENT_XML", xml);
			return intent;
		}
	}
}
