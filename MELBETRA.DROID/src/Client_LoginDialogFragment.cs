/*
 * Full-screen login dialog. It prefills saved credentials, and on Login it authenticates. On
 * success it records the login, saves or clears the stored credentials, opens either onboarding or
 * the client menu, and dismisses itself. A second button downloads the user guide, saves it as a
 * file and offers a chooser to open it. Both actions show a modal spinner held in _progressDialog,
 * with continuations run on the UI context. Button handlers are attached in OnViewCreated and
 * detached in OnDestroyView.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using System;
using System.Threading;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Content.Res;
using System.Threading.Tasks;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Views.InputMethods;
using System.Net.Http;
using Android.Net;

namespace MELBETRA.DROID
{
	public class Client_LoginDialogFragment : Android.App.DialogFragment
{
		ProgressDialog _progressDialog;
		Button _downloadUserGuideButton;
		Button _loginButton;
		/// <summary>
		/// A new source is created for each login attempt. Only the login spinner's dismissal
		/// cancels it.
		/// </summary>
		CancellationTokenSource _cancellationTokenSource;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			base.OnCreateDialog(savedInstanceState);
			Dialog dialog = new Dialog(Activity, Resource.Style.FullScreenDialog);
			dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
			return dialog;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.client_login, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			SetViews(view);
			SetCredentials(view);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Any toolbar menu item closes the dialog.
			Dismiss();
			return base.OnOptionsItemSelected(item);
		}

		public override void Dismiss()
		{
			// The keyboard is hidden before dismissal, while Activity.CurrentFocus still refers to
			// the dialog's field.
			HideKeyboard();
			base.Dismiss();
		}

		public override void OnDestroyView()
		{
			// For a retained instance, clearing the dismiss message stops the view teardown from
			// dismissing the dialog itself.
			if (Dialog != null && RetainInstance)
			{
				Dialog.SetDismissMessage(null);
			}
			if (_progressDialog != null)
			{
				// Dismissing here also raises DismissEvent on a login spinner, which cancels that
				// attempt's token.
				_progressDialog.Dismiss();
			}
			_loginButton.Click -= LoginButton_Click;
			_downloadUserGuideButton.Click -= DownloadUserGuideButton_Click;
			base.OnDestroyView();
		}

		private void SetViews(View view)
		{
			Android.Support.V7.Widget.Toolbar toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			toolbar.SetNavigationIcon(Resource.Drawable.back_chevron_long_blue);
			toolbar.SetNavigationOnClickListener(new ToolBarNavigationClickListener(this));

			_loginButton = view.FindViewById<Button>(Resource.Id.client_login_login_button);
			_loginButton.Click += LoginButton_Click;

			_downloadUserGuideButton = view.FindViewById<Button>(Resource.Id.client_login_download_user_guide_button);
			_downloadUserGuideButton.Click += DownloadUserGuideButton_Click;
		}

		private void ShowIndeterminateSpinningProgressDialog(string message, bool showCancel = true)
		{
			// Each call makes a new dialog and replaces the field, so later Hide calls act on the
			// most recent spinner.
			_progressDialog = new ProgressDialog(Activity);
			_progressDialog.SetMessage(message);
			// Back and outside touches can't close it, so it ends only through its button or code.
			_progressDialog.SetCancelable(false);
			_progressDialog.SetCanceledOnTouchOutside(false);
			_progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			_progressDialog.Indeterminate = true;

			if (showCancel)
			{
				// The handler is empty because pressing the button dismisses the dialog anyway,
				// and that dismissal raises DismissEvent.
				_progressDialog.SetButton("CANCEL", (sender, e) =>
				{
				});

				// Only the cancellable login spinner is wired to the token. The Hide calls in the
				// continuations don't raise DismissEvent, so completing a login doesn't cancel
				// anything.
				_progressDialog.DismissEvent += ProgressDialog_DismissEvent;
			}

			_progressDialog.Show();
		}

		private void SetCredentials(View view)
		{
			TextInputEditText usernameEditText = view.FindViewById<TextInputEditText>(Resource.Id.client_login_username_editText);
			TextInputEditText passwordEditText = view.FindViewById<TextInputEditText>(Resource.Id.client_login_password_editText);
			CheckBox saveLoginCredentialsCheckBox = view.FindViewById<CheckBox>(Resource.Id.client_login_save_login_credentials_checkBox);

			// Null when nothing is saved, in which case the fields and checkbox keep their layout
			// defaults.
			Tuple<string, string> loginCredentials = SharedPreferencesManager.LoadClientLoginCredentials(Activity);

			if (loginCredentials != null)
			{
				usernameEditText.Text = loginCredentials.Item1;
				passwordEditText.Text = loginCredentials.Item2;
				saveLoginCredentialsCheckBox.Checked = true;
			}
		}

		private void ProgressDialog_DismissEvent(object sender, EventArgs e)
		{
			_cancellationTokenSource.Cancel();
		}

		private void ShowDialog(string title, string message, string buttonText)
		{
			Android.Support.V7.App.AlertDialog.Builder alert;
			alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);
			alert.SetTitle(title);
			alert.SetMessage(message);
			// The neutral button only closes the alert.
			alert.SetNeutralButton(buttonText, (d, e) =>
			{

			});
			alert.Show();
		}

		private void HideKeyboard()
		{
			// With no focused view there is no window token to hide the keyboard from.
			if (Activity.CurrentFocus != null)
			{
				InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
			}
		}

        private void DownloadUserGuideButton_Click(object sender, EventArgs e)
        {
            HideKeyboard();
            ShowIndeterminateSpinningProgressDialog("Downloading...", false);

            eBusinessManager.DownloadUserGuide(false).ContinueWith(arg =>
            {
                if (arg.Exception == null)
                {
                    // The result is a base64 string, decoded to the file's bytes. On success,
                    // LoadUserGuide hides the spinner after saving.
                    LoadUserGuide(Convert.FromBase64String(arg.Result));
                }
                else
                {
                    // On failure the spinner is hidden here, since LoadUserGuide never runs.
                    _progressDialog.Hide();
                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            HideKeyboard();
            ShowIndeterminateSpinningProgressDialog("Logging in...", true);

            var usernameEditText = View.FindViewById<TextInputEditText>(Resource.Id.client_login_username_editText);
			var passwordEditText = View.FindViewById<TextInputEditText>(Resource.Id.client_login_password_editText);

            // Assigned before the request starts, so dismissing the spinner can cancel this
            // attempt.
            _cancellationTokenSource = new CancellationTokenSource();
            eBusinessManager.AuthenticateMobileLogin(usernameEditText.Text.Trim(), passwordEditText.Text.Trim(), _cancellationTokenSource).ContinueWith(arg =>
            {
                // The spinner is hidden first, whatever the outcome.
                _progressDialog.Hide();
                // A cancelled login ends silently, leaving the dialog open.
                if (arg.IsCanceled)
                {
                    return;
                }
                if (arg.Exception == null)
                {
                    LoadUserAccess(arg.Result);
                }
                else
                {
                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

		private void LoadUserAccess(UserAccess userAccess)
		{
			// Access and app version are checked in turn. Either failure shows an alert and leaves
			// the dialog open for another try.
			if (userAccess.MobileLoginAccess)
			{
                if (userAccess.ValidAppVersion)
                {
                    //Login
                    User.Instance.Login(userAccess);

                    var saveLoginCredentialsCheckBox = View.FindViewById<CheckBox>(Resource.Id.client_login_save_login_credentials_checkBox);
                    var usernameEditText = View.FindViewById<TextInputEditText>(Resource.Id.client_login_username_editText);
                    var passwordEditText = View.FindViewById<TextInputEditText>(Resource.Id.client_login_password_editText);

                    // The credentials are read from the fields again and trimmed the same way as
                    // when they were sent.
                    if (saveLoginCredentialsCheckBox.Checked)
                    {
                        SharedPreferencesManager.SaveClientLoginCredentials(Activity, usernameEditText.Text.Trim(), passwordEditText.Text.Trim());
                    }
                    else
                    {
                        SharedPreferencesManager.DeleteClientLoginCredentials(Activity);
                    }

                    //Has seen tutorial yet?
                    if (SharedPreferencesManager.ClientViewedTutorial(Activity) == false)
                    {
                        Intent i = new Intent(Activity, typeof(OnboardingActivity));
                        // The onboarding type is passed as its integer value.
                        i.PutExtra("ONBOARDING_TYPE", (int)UserOnboardingType.Client);
                        StartActivity(i);
                        Activity.OverridePendingTransition(Resource.Animation.enter, Resource.Animation.stay);
                    }
                    else
                    {
                        Intent i = new Intent(Activity, typeof(Client_MenuActivity));
                        StartActivity(i);
                        Activity.OverridePendingTransition(Resource.Animation.enter, Resource.Animation.stay);
                    }

                    // Dismissed only after the next activity has been started.
                    Dismiss();
                }
                else
                {
                    ShowDialog("Access Denied", "A mandatory update is required. Please visit the App Store and download the latest update for this app.", "OK");
                }
			}
			else
			{
				ShowDialog("Access Denied", "Either the user name or password you entered was invalid, or your user account has not been set up.  If you have forgotten your password, you can retrieve it using the login page of our website.", "OK");
			}
		}

		private void LoadUserGuide(byte[] data)
        {
            // The bytes are written as userguide.pdf, and the result is a Uri for the saved file.
            FileProviderManager.SaveFile(Activity, "userguide.pdf", data).ContinueWith(arg =>
            {
                _progressDialog.Hide();

                if (arg.Exception == null)
                {
                    Android.Net.Uri uri = arg.Result;

                    var intent = new Intent(Intent.ActionView);
                    intent.SetAction(Intent.ActionView);
                    // Lets the app chosen by the user read the file's Uri.
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission); //For API 24
                    // The MIME type comes from the content resolver for that Uri.
                    intent.SetDataAndType(uri, Activity.ContentResolver.GetType(uri));
                    intent.PutExtra(Intent.ExtraStream, uri);

                    StartActivity(Intent.CreateChooser(intent, "Open With"));
                }
                else
                {
                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
