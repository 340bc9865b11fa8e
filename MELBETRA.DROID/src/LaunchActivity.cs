using Android.App;
using Android.OS;
using MELBETRA.PortableLibrary;
using System.Threading.Tasks;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The program's start: checks network, Play services and the app version, then logs in with
    /// the saved credentials or opens the start screen. NoHistory keeps it off the back stack while
    /// AutoLogin still starts activities from it later.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true)]
    public class LaunchActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var app = (App)Application;
            app.CheckPushDeviceCredentials();

            if (!app.IsNetworkAvailable())
            {
                app.ShowMainActivity(this, "LAUNCH_ERROR_CODE", 1);
            }
            else if (!app.IsPlayServicesAvailable(this))
            {
                app.ShowMainActivity(this, "LAUNCH_ERROR_CODE", 2);
            }
            else
            {
                eBusinessManager.AuthenticateAppVersion().ContinueWith(arg =>
                {
                    if (arg.Exception == null && !arg.Result)
                    {
                        app.ShowMainActivity(this, "LAUNCH_ERROR_CODE", 3);
                    }
                    else if (User.Instance.IsLoggedIn)
                    {
                        app.ShowMainActivity(this);
                    }
                    else
                    {
                        // A failed version check is left to AutoLogin, which then opens the start screen.
                        app.AutoLogin(this);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }
}
