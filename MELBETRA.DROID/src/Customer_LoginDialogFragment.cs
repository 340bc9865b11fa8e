/*
 * Runs the customer login in a full-screen dialog. A tap reads and trims the four fields, shows a
 * modal spinner, and sends the fields to eBusinessManager with a token that the spinner's
 * dismissal cancels. The reply comes back on the UI thread. LoadUserAccess then either reports why
 * access was refused, or logs the user in, saves the entries, starts the menu or the onboarding
 * and closes the dialog. The keyboard is hidden before the request and again on every Dismiss.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Customer login with the last eight of the VIN, first and last name and ZIP code. The
    /// credentials are saved on success, so the next start logs in by itself.
    /// </summary>
    public class Customer_LoginDialogFragment : Android.App.DialogFragment
    {
        ProgressDialog _progressDialog;
        Button _loginButton;
        CancellationTokenSource _cancellationTokenSource;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreateDialog(savedInstanceState);
            // The base dialog is replaced by one in the full-screen style, and its window
            // animations come from DialogAnimation.
            Dialog dialog = new Dialog(Activity, Resource.Style.FullScreenDialog);
            dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            return dialog;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.customer_login, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Android.Support.V7.Widget.Toolbar toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.SetNavigationIcon(Resource.Drawable.back_chevron_long_blue);
            toolbar.SetNavigationOnClickListener(new ToolBarNavigationClickListener(this));

            _loginButton = view.FindViewById<Button>(Resource.Id.customer_login_login_button);
            _loginButton.Click += LoginButton_Click;
        }

        public override void Dismiss()
        {
            HideKeyboard();
            base.Dismiss();
        }

        public override void OnDestroyView()
        {
            // Clearing the dismiss message stops a retained fragment's dialog from dismissing the
            // fragment when its view is torn down on a configuration change.
            if (Dialog != null && RetainInstance)
            {
                Dialog.SetDismissMessage(null);
            }
            if (_progressDialog != null)
            {
                // Dismissing the spinner raises its DismissEvent, which cancels any login still
                // running.
                _progressDialog.Dismiss();
            }
            _loginButton.Click -= LoginButton_Click;
            base.OnDestroyView();
        }

        private void HideKeyboard()
        {
            // With no focused view there is no window token to pass, so nothing is done.
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
            }
        }

        private string FieldText(int id)
        {
            // Trim removes stray spaces, so " Smith " is both sent and saved as "Smith".
            return View.FindViewById<TextInputEditText>(id).Text.Trim();
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            HideKeyboard();

            var lastEightVin = FieldText(Resource.Id.customer_login_vin_editText);
            var firstName = FieldText(Resource.Id.customer_login_first_name_editText);
            var lastName = FieldText(Resource.Id.customer_login_last_name_editText);
            var zipCode = FieldText(Resource.Id.customer_login_zip_code_editText);

            // Each attempt gets a fresh token source, so cancelling an earlier attempt does not
            // affect this one.
            _cancellationTokenSource = new CancellationTokenSource();

            _progressDialog = new ProgressDialog(Activity);
            _progressDialog.SetMessage("Logging in...");
            _progressDialog.SetCancelable(false);
            _progressDialog.SetCanceledOnTouchOutside(false);
            _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            _progressDialog.Indeterminate = true;
            // The handler is empty because pressing a dialog button dismisses the dialog, and the
            // DismissEvent below does the cancelling.
            _progressDialog.SetButton("CANCEL", (s, a) =>
            {
            });
            // Any dismissal, whether by the button or from OnDestroyView, cancels the request.
            _progressDialog.DismissEvent += (s, a) => _cancellationTokenSource.Cancel();
            _progressDialog.Show();

            // The phone number is not asked for: an empty one is not checked.
            eBusinessManager.AuthenticateCustomerLogin(lastEightVin, firstName, lastName, zipCode, string.Empty, _cancellationTokenSource).ContinueWith(arg =>
            {
                // Hide, unlike Dismiss, does not raise DismissEvent, so the finished request's
                // token is not cancelled afterwards.
                _progressDialog.Hide();
                if (arg.IsCanceled)
                {
                    // A cancelled login tells the user nothing.
                    return;
                }
                if (arg.Exception == null)
                {
                    LoadUserAccess(arg.Result, lastEightVin, firstName, lastName, zipCode);
                }
                else
                {
                    // The task's AggregateException wraps the real error, and that inner error is
                    // what the handler receives.
                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LoadUserAccess(UserAccess userAccess, string lastEightVin, string firstName, string lastName, string zipCode)
        {
            // Access is checked in order: first mobile login access, then the app version. Only
            // when both pass does the login go ahead.
            if (!userAccess.MobileLoginAccess)
            {
                ExceptionHandler.HandleError(Activity, "Verification Failed", Activity.Resources.GetString(Resource.String.phone_verification_error_message));
            }
            else if (!userAccess.ValidAppVersion)
            {
                ExceptionHandler.HandleError(Activity, "Access Denied", "A mandatory update is required. Please visit the App Store and download the latest update for this app.");
            }
            else
            {
                User.Instance.Login(userAccess);
                // The saved phone value is empty, just as it was in the request.
                SharedPreferencesManager.SaveCustomerLoginCredentials(Activity, lastEightVin, firstName, lastName, zipCode, string.Empty);

                Intent intent;
                // A customer who has seen the tutorial goes straight to the menu; otherwise
                // onboarding opens for the customer type.
                if (SharedPreferencesManager.CustomerViewedTutorial(Activity))
                {
                    intent = new Intent(Activity, typeof(Customer_MenuActivity));
                }
                else
                {
                    intent = new Intent(Activity, typeof(OnboardingActivity));
                    intent.PutExtra("ONBOARDING_TYPE", (int)UserOnboardingType.Customer);
                }
                // The same extras as App.AutoLogin gives the customer menu; the onboarding passes them on.
                intent.PutExtra("LAST_EIGHT_VIN", lastEightVin);
                intent.PutExtra("FIRST_NAME", firstName);
                intent.PutExtra("LAST_NAME", lastName);
                intent.PutExtra("ZIP_CODE", zipCode);
                StartActivity(intent);
                Activity.OverridePendingTransition(Resource.Animation.enter, Resource.Animation.stay);

                // Dismiss runs after the next activity has started and also hides the keyboard
                // again.
                Dismiss();
            }
        }
    }
}
