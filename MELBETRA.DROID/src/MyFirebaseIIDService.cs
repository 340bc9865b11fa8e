using Android.App;
using Firebase.Iid;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Saves each new push token with device ID 0, so CheckPushDeviceCredentials registers it with
    /// the server at the next start.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            ((App)Application.Context).SavePushDeviceCredentials(0, FirebaseInstanceId.Instance.Token);
        }
    }
}
