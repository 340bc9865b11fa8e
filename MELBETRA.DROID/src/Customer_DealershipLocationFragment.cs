/*
 * Shows one dealership's details and map, loading the dealership on first display and reusing it
 * when the view is rebuilt. The map arrives through OnMapReady and the dealership through
 * LoadDealership's continuation, in either order. Both paths call AddMarker, which acts only once
 * both are set. While resumed, the fragment listens to FusedLocationManager and recomputes the
 * distance on each update. The MapView is a plain view, so the fragment passes each lifecycle call
 * on to it by hand.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// One dealership: name, address, phone, its map marker, call, directions and its distance
    /// from the device. Dealer ID 0, or an ID the server does not know, shows the message that
    /// points to the locator, and the activity's locator button.
    /// </summary>
    public class Customer_DealershipLocationFragment : Fragment, IOnMapReadyCallback
    {
        MapView _mapView;
        GoogleMap _googleMap;
        View _detailsLayout;
        TextView _noDealershipTextView;
        TextView _nameTextView;
        TextView _addressTextView;
        TextView _phoneTextView;
        TextView _distanceTextView;

        /// <summary>
        /// 0 means there is no dealership; only the constructor sets this.
        /// </summary>
        int _dealerID;
        /// <summary>
        /// Null until the load finishes, and still null if the list has no dealer with this ID. It
        /// outlives the view, so a rebuilt view shows it again without a new request.
        /// </summary>
        Dealership _dealership;

        /// <summary>
        /// The request codes tell OnRequestPermissionsResult which of the two requests is being
        /// answered.
        /// </summary>
        const int PERMISSION_LOCATION_REQUEST_CODE = 1;
        const int PERMISSION_CALL_PHONE_REQUEST_CODE = 2;

        public Customer_DealershipLocationFragment(int dealerID)
        {
            _dealerID = dealerID;
        }

        /////////////////////////////////////////////
        /// LifeCycle
        /////////////////////////////////////////////

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Customer_DealershipLocationFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _detailsLayout = view.FindViewById(Resource.Id.dealershipLocation_detailsLinearLayout);
            _noDealershipTextView = view.FindViewById<TextView>(Resource.Id.dealershipLocation_noDealershipTextView);
            _nameTextView = view.FindViewById<TextView>(Resource.Id.dealershipLocation_nameTextView);
            _addressTextView = view.FindViewById<TextView>(Resource.Id.dealershipLocation_addressTextView);
            _phoneTextView = view.FindViewById<TextView>(Resource.Id.dealershipLocation_phoneTextView);
            _distanceTextView = view.FindViewById<TextView>(Resource.Id.dealershipLocation_distanceTextView);
            view.FindViewById<Button>(Resource.Id.dealershipLocation_callButton).Click += CallButton_Click;
            view.FindViewById<Button>(Resource.Id.dealershipLocation_directionsButton).Click += DirectionsButton_Click;

            _mapView = (MapView)view.FindViewById(Resource.Id.dealershipLocation_mapView);
            // The MapView needs the creation call passed on from the fragment before the map can
            // be requested.
            _mapView.OnCreate(savedInstanceState);
            _mapView.GetMapAsync(this);

            // Three cases: no dealer, a dealership already loaded, or a first load.
            if (_dealerID == 0)
            {
                ShowNoDealership();
            }
            else if (_dealership != null)
            {
                ShowDealership();
            }
            else
            {
                LoadDealership();
                // The distance needs the device's location.
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                {
                    // Below Android 6.0 (M), permissions are granted at install and cannot be
                    // requested at run time. On a grant, OnRequestPermissionsResult connects the
                    // location manager.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, PERMISSION_LOCATION_REQUEST_CODE);
                    }
                }
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // If the results are empty (an interrupted request) or any permission is refused, this
            // returns: location then shows no distance, and a call shows no dialog.
            if (grantResults.Length == 0 || grantResults.Any(x => x != Permission.Granted))
            {
                return;
            }

            switch (requestCode)
            {
                case PERMISSION_LOCATION_REQUEST_CODE:
                    // Connect is called again because the call in OnResume ran before the
                    // permission was granted.
                    FusedLocationManager.Instance.Connect(Activity);
                    break;
                case PERMISSION_CALL_PHONE_REQUEST_CODE:
                    // The call dialog opens right after the grant, with no second tap needed.
                    ShowCallDealershipAlertDialog();
                    break;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            _mapView.OnResume();

            // This subscription is removed again in OnPause, so updates arrive only while the
            // fragment is resumed and each resume adds just one handler.
            FusedLocationManager.Instance.LocationUpdated += LocationUpdated;
            FusedLocationManager.Instance.Connect(Activity);
        }

        public override void OnPause()
        {
            base.OnPause();
            _mapView.OnPause();

            FusedLocationManager.Instance.LocationUpdated -= LocationUpdated;
            FusedLocationManager.Instance.Disconnect();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _mapView.OnDestroy();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _mapView.OnLowMemory();
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            _googleMap = googleMap;
            // The map's own toolbar is turned off; directions go through the fragment's button
            // instead.
            _googleMap.UiSettings.MapToolbarEnabled = false;
            _googleMap.MapType = GoogleMap.MapTypeNormal;
            MapsInitializer.Initialize(Activity);
            AddMarker();
        }

        /////////////////////////////////////////////
        /// Data
        /////////////////////////////////////////////

        /// <summary>
        /// No server call returns one dealership by ID, so it is taken from the list of all
        /// dealerships (dealer group 0 is "All Dealer Groups").
        /// </summary>
        void LoadDealership()
        {
            // The continuation runs on the captured UI synchronization context, so it can set view
            // text directly.
            eBusinessManager.GetDealershipList(0, new CancellationTokenSource()).ContinueWith(result =>
            {
                if (result.Exception == null)
                {
                    // FirstOrDefault gives null for an unknown ID, and ShowDealership turns that
                    // into the no-dealership message.
                    _dealership = result.Result.Items.FirstOrDefault(x => x.ID == _dealerID);
                    ShowDealership();
                }
                else
                {
                    // A failed task holds an AggregateException; its InnerException is the
                    // original error, and that is what the handler receives.
                    ExceptionHandler.HandleException(Activity, result.Exception.InnerException);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void ShowDealership()
        {
            if (_dealership == null)
            {
                ShowNoDealership();
                return;
            }

            _nameTextView.Text = _dealership.Name;
            _addressTextView.Text = _dealership.Address;
            _phoneTextView.Text = FormatPhone(_dealership.Phone);
            AddMarker();
            UpdateDistance();
        }

        void ShowNoDealership()
        {
            _detailsLayout.Visibility = ViewStates.Gone;
            _noDealershipTextView.Visibility = ViewStates.Visible;
            // The locator button is in the activity's layout, not the fragment's, so it is found
            // through Activity.
            Activity.FindViewById(Resource.Id.general_bottomToolbar).Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Runs once both the map and the dealership are there, whichever comes last.
        /// </summary>
        void AddMarker()
        {
            if (_googleMap != null && _dealership != null)
            {
                LatLng position = new LatLng(_dealership.Latitude, _dealership.Longitude);
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetPosition(position);
                markerOptions.SetTitle(_dealership.Name);
                markerOptions.SetSnippet(_dealership.Address);
                // ShowInfoWindow opens the marker's name and address bubble without a tap.
                _googleMap.AddMarker(markerOptions).ShowInfoWindow();

                CameraPosition.Builder builder = new CameraPosition.Builder();
                builder.Target(position);
                builder.Zoom(14);
                // The camera animates to the marker instead of jumping there.
                _googleMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(builder.Build()));
            }
        }

        /// <summary>
        /// The driving distance from the device's last known location; nothing is shown without a
        /// location or when the distance cannot be found.
        /// </summary>
        void UpdateDistance()
        {
            // The location is read fresh on every call, so whichever comes later, the dealership
            // load or a location update, computes the distance.
            var location = FusedLocationManager.Instance.LastKnownLocation;
            if (_dealership != null && location != null)
            {
                GoogleMapsManager.GetDistance(location.Latitude, location.Longitude, _dealership.Latitude, _dealership.Longitude).ContinueWith(result =>
                {
                    // With one origin and one destination the response has one row with one
                    // element. The text changes only when both the response and that element
                    // report OK; otherwise the earlier text stays.
                    if (result.Exception == null && result.Result.status == "OK" && result.Result.row[0].element[0].status == "OK")
                    {
                        // The element's text is already formatted, so a text of 5.2 km shows as
                        // 5.2 km away.
                        _distanceTextView.Text = string.Format("{0} away", result.Result.row[0].element[0].distance.text);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        void LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
            UpdateDistance();
        }

        /////////////////////////////////////////////
        /// Call and directions
        /////////////////////////////////////////////

        void CallButton_Click(object sender, EventArgs e)
        {
            // Until the dealership has loaded, or when there is none, the button does nothing.
            if (_dealership != null)
            {
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.CallPhone) == Permission.Granted)
                {
                    ShowCallDealershipAlertDialog();
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    // A grant answers through OnRequestPermissionsResult, which opens the dialog.
                    RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, PERMISSION_CALL_PHONE_REQUEST_CODE);
                }
            }
        }

        void ShowCallDealershipAlertDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Contact Dealership");
            // _dealership is set whenever this runs, because both paths here start from a
            // call-button tap that checked it.
            builder.SetMessage(string.Format("Call {0}?", FormatPhone(_dealership.Phone)));
            builder.SetNegativeButton("CANCEL", (sender, e) => { });
            builder.SetPositiveButton("CALL", (sender, e) =>
            {
                // ACTION_CALL places the call at once, which is why CALL_PHONE is needed; the raw,
                // unformatted number goes into the tel: URI.
                Intent intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + _dealership.Phone));
                Activity.StartActivity(intent);
            });
            builder.Show();
        }

        void DirectionsButton_Click(object sender, EventArgs e)
        {
            if (_dealership != null)
            {
                // InvariantCulture keeps a dot as the decimal point, so 40.5 and -74.25 give
                // daddr=40.5,-74.25 even where the device's culture uses a comma.
                string directionsUrl = string.Format(CultureInfo.InvariantCulture, "http://maps.google.com/maps?daddr={0},{1}", _dealership.Latitude, _dealership.Longitude);
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(directionsUrl));
                Activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// Ten-digit numbers are shown as (xxx)-xxx-xxxx, any other as they are.
        /// </summary>
        static string FormatPhone(string phone)
        {
            // Example: 5551234567 becomes (555)-123-4567, while a nine- or eleven-digit string
            // passes through unchanged.
            return phone.Length == 10 ? string.Format("({0})-{1}-{2}", phone.Substring(0, 3), phone.Substring(3, 3), phone.Substring(6, 4)) : phone;
        }
    }
}
