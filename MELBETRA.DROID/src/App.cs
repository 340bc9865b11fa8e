/*
 * Application-wide helpers for an Android app: they check network and Google Play services, show
 * the no-connection and update-required dialogs, store push-notification device credentials, and
 * log in at launch from saved credentials. Each dialog is kept in a field so that a second request
 * while it is on screen creates nothing new, and the Is/Dismiss methods read that same field.
 * Async calls to eBusinessManager and FirebaseManager are finished in ContinueWith callbacks.
 * Callbacks that touch UI are scheduled on the synchronization context of the calling thread, so
 * those methods must be called from the UI thread.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using System;
using System.Text;
using System.Threading;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Android instantiates this class as the process Application. The lifecycle callbacks it
    /// registers are set up once in OnCreate.
    /// </summary>
    [Application(Debuggable=false)]
    public class App : Application
    {
        /// <summary>
        /// Last update dialog created, or null if none has been shown. It is reused only to test
        /// IsShowing before another is built.
        /// </summary>
        private AlertDialog _updateDialog;
        private AlertDialog _connectionDialog;
        /// <summary>
        /// Registered both as activity lifecycle callbacks and as component callbacks, so its type
        /// implements both interfaces.
        /// </summary>
        private ActivityLifeCycleCallBack _activityLifeCycleCallBack;
        /// <summary>
        /// Plain holder with no logic of its own. Nothing in this class assigns it.
        /// </summary>
        private Activity _currentActivity;
        /// <summary>
        /// Key of the int device id inside the PUSH_DEVICE_CREDENTIALS preferences file.
        /// </summary>
        const string PUSH_DEVICE_ID = "PUSH_DEVICE_ID";
        const string PUSH_DEVICE_TOKEN = "PUSH_DEVICE_TOKEN";
        /// <summary>
        /// Name of the private SharedPreferences file that holds the push id and token.
        /// </summary>
        const string PUSH_DEVICE_CREDENTIALS = "PUSH_DEVICE_CREDENTIALS";

        public Activity CurrentActivity
        {
            get
            {
                return _currentActivity;
            }
            set
            {
                _currentActivity = value;
            }
        }

        public App()
        {

        }

        /// <summary>
        /// Constructor Xamarin needs to wrap an instance that already exists on the Java side,
        /// given its JNI handle.
        /// </summary>
        public App(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();
            // Callbacks are registered before the font override, right after base.OnCreate, so
            // activities created later are observed.
            _activityLifeCycleCallBack = new ActivityLifeCycleCallBack();
            RegisterActivityLifecycleCallbacks(_activityLifeCycleCallBack);
            RegisterComponentCallbacks(_activityLifeCycleCallBack);
            // Passes the typeface name "MONOSPACE" and a font asset path to FontsOverride.
            FontsOverride.SetDefaultFont(this, "MONOSPACE", "fonts/Geogrotesque-Regular.ttf");
        }

        public bool IsUpdateDialogShowing()
        {
            // False when no update dialog has ever been created.
            var showing = false;
            if (_updateDialog != null)
            {
                showing = _updateDialog.IsShowing;
            }
            return showing;
        }

        public bool IsConnectionDialogShowing()
        {
            var showing = false;
            if (_connectionDialog != null)
            {
                showing = _connectionDialog.IsShowing;
            }
            return showing;
        }

        /// <summary>
        /// Does nothing if no connection dialog was ever created; dismissing one that is already
        /// hidden is harmless.
        /// </summary>
        public void DismissConnectionDialog()
        {
            if (_connectionDialog != null)
            {
                _connectionDialog.Dismiss();
            }
        }

        public void DismissUpdateDialog()
        {
            if (_updateDialog != null)
            {
                _updateDialog.Dismiss();
            }
        }

        public bool IsNetworkAvailable()
        {
            var connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
            // True only when an active network exists and reports itself connected. Null active
            // info, as in airplane mode, gives false.
            return (connectivityManager.ActiveNetworkInfo != null) && connectivityManager.ActiveNetworkInfo.IsConnected;
        }
       

        public bool IsPlayServicesAvailable(Context context)
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            // Any result code other than Success, including ones the user could resolve, counts as
            // unavailable.
            return resultCode == ConnectionResult.Success;
        }

        public void WillEnterForeground(Context context)
        {
            // Without a network the version check is skipped and only the connection alert is
            // shown.
            if (!IsNetworkAvailable())
            {
                ShowInternetConnectionAlert(context);
            }
            else
            {
                Task<bool> task = eBusinessManager.AuthenticateAppVersion();
                // FromCurrentSynchronizationContext makes the continuation run on the caller's UI
                // thread, which the dialog needs; a false result means the installed version was
                // not accepted.
                task.ContinueWith(arg =>
                {
                    var result = arg.Result;
                    if (!result)
                    {
                        ShowUpdateAlert(context);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        public void SavePushDeviceCredentials(int deviceID, string deviceToken)
        {

            //save push local
            var credentials = GetSharedPreferences(PUSH_DEVICE_CREDENTIALS, Android.Content.FileCreationMode.Private);
            // Two separate edits, each applied asynchronously; a read right after may see the id
            // written but not yet the token.
            credentials.Edit().PutInt(PUSH_DEVICE_ID, deviceID).Apply();
            credentials.Edit().PutString(PUSH_DEVICE_TOKEN, deviceToken).Apply();


            // Only a logged-in user is linked to the device. A nonzero LoginID links it to that
            // login, and a LoginID of 0 links it by user name instead.
            if (User.Instance.IsLoggedIn)
            {
                if (User.Instance.LoginID != 0)
                {
                    Task<bool> task = eBusinessManager.AddCustomerLoginDevice(User.Instance.LoginID, deviceID);
                    // The continuation is empty, so the outcome of the link call is not checked.
                    task.ContinueWith(arg =>
                    {

                    });
                }
                else
                {
                    Task<bool> task = eBusinessManager.AddUserRegistrationDevice(User.Instance.UserName, deviceID);
                    task.ContinueWith(arg =>
                    {

                    });
                }
            }
        }

        public Tuple<int, string> LoadPushDeviceCredentials()
        {
            var credentials = GetSharedPreferences(PUSH_DEVICE_CREDENTIALS, Android.Content.FileCreationMode.Private);
            // Missing entries come back as id 0 and an empty token, which
            // CheckPushDeviceCredentials reads as "not registered".
            var id = credentials.GetInt(PUSH_DEVICE_ID, 0);
            var token = credentials.GetString(PUSH_DEVICE_TOKEN, string.Empty);
            return new Tuple<int, string>(id, token);
        }

        public void CheckPushDeviceCredentials()
        {
            var credentials = this.LoadPushDeviceCredentials();
            // A stored token with id 0 means the token was saved but the server never returned a
            // device id, so registration is retried. Example: (0, "abc") retries, while (17,
            // "abc") and (0, "") do nothing.
            if ((credentials.Item1 == 0) && (credentials.Item2 != string.Empty))
            {
                var task = FirebaseManager.AddDevice(credentials.Item2, PackageName);
                // No scheduler is passed here, unlike the UI continuations. An id of 0 from the
                // server leaves the stored pair unchanged for a later retry.
                task.ContinueWith(arg =>
                {
                    var id = arg.Result;
                    if (id != 0)
                    {
                        SavePushDeviceCredentials(id, credentials.Item2);
                    }
                });
            }
        }

        public void ShowInternetConnectionAlert(Context context)
        {
            // Guard against stacking dialogs: a new one is built only when none exists or the last
            // one was closed.
            if (_connectionDialog == null || !_connectionDialog.IsShowing)
            {
                var builder = new StringBuilder();
                builder.Append("This app requires internet connection. ");
                builder.Append("You may not be connected, or your connection may be poor. ");
                builder.AppendLine();
                builder.AppendLine();
                builder.Append("Please check your internet connection.");

                AlertDialog.Builder alert = new AlertDialog.Builder(context);
                alert.SetTitle("No Internet Connection");
                alert.SetMessage(builder.ToString());
                // OK only closes the dialog through the builder's default dismiss.
                alert.SetNegativeButton("OK", (sender, e) =>
                {
                   
                });
                alert.SetNeutralButton("SETTINGS", (sender, e) =>
                {
                    // Opens the system Settings screen by its action string, using the context
                    // passed in rather than the application.
                    var intent = new Intent("android.settings.SETTINGS");
                    context.StartActivity(intent);
                });
                _connectionDialog = alert.Create();
                _connectionDialog.Show();
            }
        }

        public void ShowUpdateAlert(Context context)
        {
            if (_updateDialog == null || !_updateDialog.IsShowing)
            {
                   AlertDialog.Builder alert = new AlertDialog.Builder(context);
                alert.SetTitle("Update Available");
                alert.SetMessage("A new version of this app is available. Please update to this version now.");
                // Not cancelable, so back or an outside tap cannot close the update prompt.
                alert.SetCancelable(false);
                // Placeholder listener so the positive button exists; the real handler is attached
                // after Show.
                alert.SetPositiveButton("UPDATE", (sender, e) =>
                {
                    
                });

                _updateDialog = alert.Create();
                _updateDialog.Show();
                // GetButton is read after Show, because the button exists only once the dialog is
                // shown. Assigning Click directly replaces the dialog's own listener, so tapping
                // UPDATE opens the store without closing the prompt.
                var positiveButton = _updateDialog.GetButton((int)DialogButtonType.Positive);
                positiveButton.Click += (object sender, EventArgs e) => {
                    
                    // The market: URI needs a store app installed. If StartActivity throws, the
                    // same package id is opened as a Play Store web page.
                    try
                    {
                        Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("market://details?id={0}", this.PackageName)));
                        context.StartActivity(intent);
                    }
                    catch (Exception)
                    {
                        Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("https://play.google.com/store/apps/details?id={0}", this.PackageName)));
                        context.StartActivity(intent);
                    }
                };
            }
        }

        public void ShowPlayServicesAlert(Context context)
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            // Only a failed check that the user can resolve produces a dialog; other failures pass
            // silently.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    // Casts the context to Activity, so a non-Activity context throws here.
                    // Request code 0 is passed for the error dialog.
                    GoogleApiAvailability.Instance.GetErrorDialog(((Activity)context), resultCode, 0).Show();
                }
            }
        }


        public void AutoLogin(Context context)
        {
            // Runs only when nobody is logged in. Saved client credentials take priority over
            // customer credentials, and with neither, MainActivity opens plainly.
            if (!User.Instance.IsLoggedIn)
            {
                var clientCredentials = SharedPreferencesManager.LoadClientLoginCredentials(context);
                var customerCredentials = SharedPreferencesManager.LoadCustomerLoginCredentials(context);
                if (clientCredentials != null)
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    Task<PortableLibrary.UserAccess> task = eBusinessManager.AuthenticateMobileLogin(clientCredentials.Item1, clientCredentials.Item2, cancellationTokenSource);
                    // Any exception in the login task falls through to a plain MainActivity
                    // without an error code.
                    task.ContinueWith(arg =>
                    {
                        if (arg.Exception == null)
                        {
                            if (arg.Result.MobileLoginAccess)
                            {
                                if (arg.Result.ValidAppVersion)
                                {
                                    User.Instance.Login(arg.Result);
                                    // Builds a back stack of MainActivity under
                                    // Client_MenuActivity, so back from the menu returns to the
                                    // main screen.
                                    TaskStackBuilder.Create(context)
                                    .AddNextIntentWithParentStack(new Intent(this, typeof(MainActivity)))
                                    .AddNextIntent(new Intent(this, typeof(Client_MenuActivity)))
                                    .StartActivities();
                                }//Need to be on the newest app version
                                else { ShowMainActivity(context, "LAUNCH_ERROR_CODE", 4); }
                            }//Mobile login not enabled
                            else { ShowMainActivity(context, "LAUNCH_ERROR_CODE", 5); }
                        }
                        else { ShowMainActivity(context); }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else if (customerCredentials != null)
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    // All five customer values go to authentication, but only the first four are
                    // passed on to the menu as extras.
                    Task<PortableLibrary.UserAccess> task = eBusinessManager.AuthenticateCustomerLogin(customerCredentials.Item1, customerCredentials.Item2, customerCredentials.Item3, customerCredentials.Item4, customerCredentials.Item5, cancellationTokenSource);
                    task.ContinueWith(arg =>
                    {
                        if (arg.Exception == null)
                        {
                            if (arg.Result.MobileLoginAccess)
                            {
                                if (arg.Result.ValidAppVersion)
                                {
                                    User.Instance.Login(arg.Result);
                                    var gotoCustomerMenu = new Intent(this, typeof(Customer_MenuActivity));
                                    gotoCustomerMenu.PutExtra("LAST_EIGHT_VIN", customerCredentials.Item1);
                                    gotoCustomerMenu.PutExtra("FIRST_NAME", customerCredentials.Item2);
                                    gotoCustomerMenu.PutExtra("LAST_NAME", customerCredentials.Item3);
                                    gotoCustomerMenu.PutExtra("ZIP_CODE", customerCredentials.Item4);
                                    TaskStackBuilder.Create(context)
                                    .AddNextIntentWithParentStack(new Intent(this, typeof(MainActivity)))
                                    .AddNextIntent(gotoCustomerMenu)
                                    .StartActivities();
                                }//Need to be on the newest app version
                                else { ShowMainActivity(context, "LAUNCH_ERROR_CODE", 4); }  
                            }//Mobile login not enabled
                            else { ShowMainActivity(context, "LAUNCH_ERROR_CODE", 6); }
                        }
                        else { ShowMainActivity(context); }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }//No saved credentials           
                else { ShowMainActivity(context); }
            }
        }

        /// <summary>
        /// Starts MainActivity with one int extra; AutoLogin uses it to pass LAUNCH_ERROR_CODE
        /// values 4, 5 or 6.
        /// </summary>
        public void ShowMainActivity(Context context, string name, int value)
        {
            Intent intent = new Intent(context, typeof(MainActivity));
            intent.PutExtra(name, value);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Starts MainActivity with no extras, used when login fails by exception or no credentials
        /// are saved.
        /// </summary>
        public void ShowMainActivity(Context context)
        {
            Intent intent = new Intent(context, typeof(MainActivity));
            context.StartActivity(intent);
        }
    }
}
