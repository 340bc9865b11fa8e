/*
 * Start screen that shows the full-screen main page with customer login, client login, contact
 * support and website buttons. OnCreate inflates the layout, wires the four click handlers, and
 * shows the alert or error chosen by the LAUNCH_ERROR_CODE extra; OnDestroy removes those
 * handlers. Both login dialog fragments are kept in fields. This stops a button from opening a
 * second copy while one is visible and lets the back button dismiss whichever dialog is showing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
	[Activity(Label = "")]
	public class MainActivity : AppCompatActivity
	{
		/// <summary>
		/// Null until its button is first tapped; a new fragment replaces it whenever the old one
		/// is not visible.
		/// </summary>
		private Client_LoginDialogFragment _clientLoginDialog;
		private Customer_LoginDialogFragment _customerLoginDialog;

		private Button _customerLoginButton;
		private Button _clientLoginButton;
		private Button _contactSupportButton;
		private Button _visitWebsiteButton;

		private ImageView _backgroundImageView;
		private TextView _clientLoginTextView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.main_page);

			// Hides the status bar; clearing ForceNotFullscreen stops that flag from overriding
			// Fullscreen.
			Window.AddFlags(WindowManagerFlags.Fullscreen);
			Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);

			_customerLoginButton = FindViewById<Button>(Resource.Id.customer_DoneButton);
			_clientLoginButton = FindViewById<Button>(Resource.Id.client_LoginButton);
			_contactSupportButton = FindViewById<Button>(Resource.Id.contactSupportButton);
			_visitWebsiteButton = FindViewById<Button>(Resource.Id.visitWebsiteButton);
			_backgroundImageView = FindViewById<ImageView>(Resource.Id.background_ImageView);
			_clientLoginTextView = FindViewById<TextView>(Resource.Id.client_LoginTextView);

			_customerLoginButton.Click += CustomerLoginButton_Click;
			_clientLoginButton.Click += ClientLoginButton_Click;
			_contactSupportButton.Click += ContactSupportButton_Click;
			_visitWebsiteButton.Click += VisitWebsiteButton_Click;

			// Codes 1 to 3 call alerts on App and codes 4 to 6 show a titled error through
			// ExceptionHandler. Code 0, the default when the extra is absent, and any other value
			// show nothing.
			switch (this.Intent.GetIntExtra("LAUNCH_ERROR_CODE", 0))
			{
				case 1:
					((App)Application).ShowInternetConnectionAlert(this);
					break;
				case 2:
					((App)Application).ShowPlayServicesAlert(this);
					break;
				case 3:
					((App)Application).ShowUpdateAlert(this);
					break;
				case 4:
					ExceptionHandler.HandleError(this, "Access Denied", "A mandatory update is required. Please visit the App Store and download the latest update for this app.");
					break;
				case 5:
					ExceptionHandler.HandleError(this, "Access Denied", "Either the user name or password you entered was invalid, or your user account has not been set up.  If you have forgotten your password, you can retrieve it using the login page of our website.");
					break;
				case 6:
					ExceptionHandler.HandleError(this, "Verification Failed", this.Resources.GetString(Resource.String.phone_verification_error_message));
					break;
			}
			// With the extra removed, a later read of this Intent gets the default 0, so nothing
			// is shown again.
			this.Intent.RemoveExtra("LAUNCH_ERROR_CODE");
		}

		void VisitWebsiteButton_Click(object sender, EventArgs e)
		{
			var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Resources.GetString(Resource.String.app_website)));
			StartActivity(intent);
		}

		void ContactSupportButton_Click(object sender, EventArgs e)
		{
			new ContactSupport_AlertDialog(this).Show();
		}

		/// <summary>
		/// Back closes the client dialog first, then the customer dialog, and leaves the activity
		/// only when neither is visible.
		/// </summary>
		public override void OnBackPressed()
		{
			if (_clientLoginDialog != null && _clientLoginDialog.IsVisible)
			{
				_clientLoginDialog.Dismiss();
			}
			else if (_customerLoginDialog != null && _customerLoginDialog.IsVisible)
			{
				_customerLoginDialog.Dismiss();
			}
			else
			{
				base.OnBackPressed();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Clears the view's reference to the background image before the click handlers are
			// detached below.
			_backgroundImageView.SetImageDrawable(null);

			_customerLoginButton.Click -= CustomerLoginButton_Click;
			_clientLoginButton.Click -= ClientLoginButton_Click;
			_contactSupportButton.Click -= ContactSupportButton_Click;
			_visitWebsiteButton.Click -= VisitWebsiteButton_Click;
		}

		void ClientLoginButton_Click(object sender, EventArgs e)
		{
			var isDialogVisible = _clientLoginDialog != null && _clientLoginDialog.IsVisible;
			if (!isDialogVisible)
			{
				_clientLoginDialog = new Client_LoginDialogFragment();
				// RetainInstance keeps the fragment across configuration changes, and the tag
				// names it in the FragmentManager.
				_clientLoginDialog.RetainInstance = true;
				_clientLoginDialog.Show(FragmentManager, "CLIENT_LOGIN");
			}
		}

		void CustomerLoginButton_Click(object sender, EventArgs e)
		{
			var isDialogVisible = _customerLoginDialog != null && _customerLoginDialog.IsVisible;
			if (!isDialogVisible)
			{
				_customerLoginDialog = new Customer_LoginDialogFragment();
				_customerLoginDialog.RetainInstance = true;
				_customerLoginDialog.Show(FragmentManager, "CUSTOMER_LOGIN");
			}
		}
	}
}
