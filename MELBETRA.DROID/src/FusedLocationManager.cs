/*
 * Wraps the fused location provider from Google Play services in one shared instance that keeps
 * the latest device position and raises LocationUpdated when it changes. Connect checks that Play
 * services is available and that both location permissions are granted, builds the GoogleApiClient
 * once, and connects it. The OnConnected callback then requests updates, which arrive in
 * OnLocationChanged. Disconnect withdraws that request before closing the connection. If the
 * checks fail, Connect does nothing and no updates arrive.
 */
using System;

using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;

using Android.Support.V4.Content;
using Android.Support.V4.App;

namespace MELBETRA.DROID
{
    public class FusedLocationManager : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, ILocationListener
    {
        /// <summary>
        /// The private constructor and Lazy field allow only one manager, created on the first read
        /// of Instance.
        /// </summary>
        private FusedLocationManager() { }

        private static readonly Lazy<FusedLocationManager> _instance = new Lazy<FusedLocationManager>(() => new FusedLocationManager());
        public static FusedLocationManager Instance { get { return _instance.Value; } }

        GoogleApiClient _googleApiClient;
        Location _lastKnownLocation;
        public Location LastKnownLocation { get { return _lastKnownLocation; } }

        /// <summary>
        /// Starting with an empty delegate lets OnLocationChanged raise the event without a null
        /// check when nothing is subscribed.
        /// </summary>
        public event EventHandler<LocationUpdatedEventArgs> LocationUpdated = delegate { };

        private void BuildGoogleApiClient(Context context)
        {
            // Passing this as both listeners routes the client's connection callbacks to the
            // methods below.
            _googleApiClient = new GoogleApiClient.Builder(context, this, this)
                .AddApi(LocationServices.API)
                .Build();
        }

        private void RequestLocationUpdates()
        {
            LocationRequest locationRequest = new LocationRequest();
            locationRequest.SetPriority(LocationRequest.PriorityBalancedPowerAccuracy);
            // With both values set, updates are wanted every 60 seconds but are accepted as often
            // as every 30 seconds.
            locationRequest.SetFastestInterval(30000); // 30 seconds
            locationRequest.SetInterval(60000); // 60 seconds

            LocationServices.FusedLocationApi.RequestLocationUpdates(_googleApiClient, locationRequest, this);
        }

        private void RemoveLocationUpdates()
        {
            LocationServices.FusedLocationApi.RemoveLocationUpdates(_googleApiClient, this);
        }

        public void Connect(Context context)
        {
            if (LocationServicesAvailable(context))
            {
                if (_googleApiClient == null)
                {
                    // The client is built only on the first successful Connect, and later calls
                    // reuse it even when given another context.
                    BuildGoogleApiClient(context);
                }

                if (!_googleApiClient.IsConnected)
                {
                    _googleApiClient.Connect();
                }
            }
        }

        public void Disconnect()
        {
            if (_googleApiClient != null)
            {
                if (_googleApiClient.IsConnected)
                {
                    // Updates are removed while the client is still connected, since removal goes
                    // through that client.
                    RemoveLocationUpdates();
                    _googleApiClient.Disconnect();
                }
            }
        }

        public bool LocationServicesAvailable(Context context)
        {
            bool servicesAvailable = false;

            // This returns true only when Play services reports Success and both fine and coarse
            // permissions are granted; if either check fails, it returns false.
            if(GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) != ConnectionResult.Success)
            {
                servicesAvailable = false;
            }
            else if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted
                || ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                servicesAvailable = false;
            }
            else
            {
                servicesAvailable = true;
            }

            return servicesAvailable;
        }

        #region IGoogleApiClientConnectionCallbacks and IGoogleApiClientOnConnectionFailledListener implementation
        public void OnConnected(Bundle bundle)
        {
            // Updates are requested only after a successful connection, so a failed connection
            // never reaches this call.
            RequestLocationUpdates();
        }

        public void OnDisconnected()
        {
        }

        public void OnConnectionFailed(ConnectionResult result)
        {

        }
        #endregion

        #region ILocationListener implementation
        public void OnLocationChanged(Location location)
        {
            // The condition reduces to a null check or inequality with the stored fix, so an equal
            // location is not stored again and raises no event.
            if (_lastKnownLocation == null || (_lastKnownLocation != null && _lastKnownLocation != location))
            {
                _lastKnownLocation = location;
                LocationUpdated(this, new LocationUpdatedEventArgs(location));
            }
        }
        #endregion

        public void OnConnectionSuspended(int cause)
        {
        }
    }
}
