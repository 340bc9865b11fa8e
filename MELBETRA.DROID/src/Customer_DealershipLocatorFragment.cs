/*
 * Shows dealerships on a Google map and in a list inside a bottom sheet, around a center point
 * taken from the device location, a geocoded search or the map camera. Most of these paths end in
 * RefreshData, which clears the map and asks eBusinessManager for dealerships within _maxDistance
 * miles. On the UI thread it then draws a radius circle and markers, moves the camera and hands
 * the result to the nested list adapter. _isLoading is set and cleared together with the loading
 * snackbar, so a request that arrives while another is pending is dropped, not queued. The
 * fragment is retained, so _currentLocation and _maxDistance survive view re-creation and
 * OnMapReady redraws from them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using SearchView = Android.Support.V7.Widget.SearchView;
using PopupMenu = Android.Widget.PopupMenu;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Implements the map-ready and camera-idle callbacks itself and registers itself for both, in
    /// SetMapView and OnMapReady.
    /// </summary>
    public class Customer_DealershipLocatorFragment : Fragment, IOnMapReadyCallback, GoogleMap.IOnCameraIdleListener
    {
        /// <summary>
        /// Recreated by SetMapView for every view; it gets the fragment's lifecycle calls
        /// (OnResume, OnPause, OnLowMemory, and OnDestroy from OnDestroyView) passed on by hand.
        /// </summary>
        MapView _mapView;
        /// <summary>
        /// Null until OnMapReady runs; the refresh, permission and event methods dereference it
        /// without a check.
        /// </summary>
        GoogleMap _googleMap;
        BottomSheetBehavior _bottomSheetBehavior;
        RecyclerView _recyclerView;
        View _bottomSheet;
        SearchView _searchView;
        Snackbar _loadingSnackBar;
        FloatingActionButton _trackLocationFloatingActionButton;
        Button _searchLocationButton;

        /// <summary>
        /// Center of the last successful dealership query, read by OnMapReady, OnCameraIdle, the
        /// filter menu and FindNearestDealership. It is assigned only after a query succeeds, so
        /// null means no results have loaded yet.
        /// </summary>
        Location _currentLocation;
        /// <summary>
        /// True from ShowLoadingBar until HideLoadingBar; RefreshData, FindNearestDealership and
        /// the user handlers check it and ignore new requests meanwhile.
        /// </summary>
        bool _isLoading;

        /// <summary>
        /// Carries the map's my-location state across view re-creation: OnSaveInstanceState copies
        /// it here and OnMapReady applies it to the new map. It is never written to the bundle.
        /// </summary>
        bool _myLocationEnabled;
        /// <summary>
        /// Search radius in miles; the filter menu sets it to 20, 30 or 50, and it defaults to 20.
        /// </summary>
        int _maxDistance;
        /// <summary>
        /// Phone number of the dealership being called. The adapter sets it before checking
        /// permission, so the dialog can read it even when it opens later from the permission
        /// callback.
        /// </summary>
        string _tempPhoneNumber;

        const int PERMISSION_LOCATION_REQUEST_CODE = 1;
        const int PERMISSION_CALL_PHONE_REQUEST_CODE = 2;
        /// <summary>
        /// Miles per meter. Dividing miles by it gives meters, e.g. 20 miles / 0.00062137 ≈ 32,187
        /// m; multiplying meters by it gives miles.
        /// </summary>
        const float METERS_TO_MILES_CONVERSION = 0.00062137f;

        /////////////////////////////////////////////
        /// LifeCycle
        /////////////////////////////////////////////

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Lets this fragment add the filter toolbar item in OnCreateOptionsMenu.
            SetHasOptionsMenu(true);
            SetDefaults();

            // Keeps this instance across configuration changes, so OnCreate and SetDefaults run
            // once while OnViewCreated runs for every new view; the radius and last center are
            // therefore kept.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Customer_DealershipLocatorFragment, container, false);
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Views are bound before the map is requested, because OnMapReady calls RefreshData,
            // which uses the snackbar, recycler view and search button.
            SetViews(view);
            SetMapView(view, savedInstanceState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Stored in a field rather than the bundle; OnMapReady can read it only because the
            // retained instance keeps its fields.
            _myLocationEnabled = _googleMap.MyLocationEnabled;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.Menu_FilterButton:
                    // Anchors the popup to the toolbar item's view, looked up in the activity's
                    // view hierarchy.
                    PopupMenu menu = new PopupMenu(Activity, Activity.FindViewById(Resource.Id.Menu_FilterButton));
                    menu.Inflate(Resource.Menu.Menu_Filter);
                    menu.MenuItemClick += PopupMenu_MenuItemClick;

                    // Checks the item that matches the current radius; any other value leaves
                    // nothing checked.
                    switch (_maxDistance)
                    {
                        case 20:
                            menu.Menu.FindItem(Resource.Id.Menu_Filter_Item_20).SetChecked(true);
                            break;
                        case 30:
                            menu.Menu.FindItem(Resource.Id.Menu_Filter_Item_30).SetChecked(true);
                            break;
                        case 50:
                            menu.Menu.FindItem(Resource.Id.Menu_Filter_Item_50).SetChecked(true);
                            break;
                    }

                    menu.Show();
                    break;
                default:
                    // Every toolbar item other than the filter button falls through to back
                    // navigation.
                    Activity.OnBackPressed();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.Menu_FilterToolbar, menu);
            
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_LOCATION_REQUEST_CODE:
                    // An empty result array means the request was interrupted, so nothing changes.
                    if (grantResults.Length == 0)
                    {
                        return;
                    }

                    // Both location permissions are requested together, so a single denial leaves
                    // the my-location layer off.
                    foreach (Permission grantResult in grantResults)
                    {
                        if (grantResult == Permission.Denied)
                        {
                            return;
                        }
                    }

                    // Turning the layer on also lets LocationUpdated start refreshing, because it
                    // acts only while this flag is set.
                    _googleMap.MyLocationEnabled = true;
                    FusedLocationManager.Instance.Connect(Activity);
                    break;
                case PERMISSION_CALL_PHONE_REQUEST_CODE:
                    // Only one permission was requested, so only the first result is checked; a
                    // grant resumes the call the user started from the list.
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        ShowCallDealershipAlertDialog();
                    }
                    break;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            _mapView.OnResume();

            // Subscribed here and removed in OnPause, so the handler is attached once per
            // foreground period.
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

        /// <summary>
        /// The retained fragment outlives its view, so each view's map is destroyed with the view.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _mapView.OnDestroy();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Repeats OnPause's cleanup when the retained fragment is finally destroyed.
            FusedLocationManager.Instance.LocationUpdated -= LocationUpdated;
            FusedLocationManager.Instance.Disconnect();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _mapView.OnLowMemory();
        }

        /////////////////////////////////////////////
        /// Defines and Sets
        /////////////////////////////////////////////

        void SetDefaults()
        {
            // Runs only from OnCreate, which a retained fragment gets once, so view re-creation
            // does not reset these values.
            _isLoading = false;
            _maxDistance = 20;
            _myLocationEnabled = false;
        }

        void SetViews(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.dealershipLocator_recyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            // The adapter holds this fragment so it can reach the activity and the call and
            // nearest-dealership methods.
            _recyclerView.SetAdapter(new Customer_DealershipLocator_ListAdapter(this));

            _searchView = view.FindViewById<SearchView>(Resource.Id.dealershipLocator_searchView);
            _searchView.QueryHint = "Enter City & State or ZIP";
            _searchView.SetIconifiedByDefault(false);
            _searchView.QueryTextSubmit += SearchView_QueryTextSubmit;
            _searchView.SetQuery(string.Empty, false);
            _searchView.Focusable = false;
            // Starts with an empty, unfocused query so the field does not hold focus when the view
            // appears.
            _searchView.ClearFocus();

            ImageView backIconImageView = _searchView.FindViewById<ImageView>(Resource.Id.search_mag_icon);
            // Tints the support SearchView's internal icon, text and close button, found by their
            // library IDs.
            backIconImageView.SetColorFilter(new Color(ContextCompat.GetColor(Activity, Resource.Color.DarkGray)));

            SearchView.SearchAutoComplete searchTextView = _searchView.FindViewById<SearchView.SearchAutoComplete>(Resource.Id.search_src_text);
            searchTextView.SetTextColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.DarkGray)));
            searchTextView.SetHintTextColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.SearchHintTextColor)));

            ImageView closeButtonImageView = _searchView.FindViewById<ImageView>(Resource.Id.search_close_btn);
            closeButtonImageView.SetColorFilter(new Color(ContextCompat.GetColor(Activity, Resource.Color.DarkGray)));

            ((View)_searchView.Parent).Measure(0, 0);

            _bottomSheet = view.FindViewById<View>(Resource.Id.bottomSheet);
            // When the layout has no bottom sheet, _bottomSheetBehavior stays null and
            // UpdateBottomSheet does nothing.
            if (_bottomSheet != null)
            {
                _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheet);
                // The search bar's container is measured with a zero, unspecified spec before
                // layout, so MeasuredHeight is its natural height; peeking exactly that much
                // leaves only the search bar visible while collapsed.
                _bottomSheetBehavior.PeekHeight = ((View)_searchView.Parent).MeasuredHeight;
                _bottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;
                // The callback gets this initial peek height as its floor and restores it on any
                // state change.
                _bottomSheetBehavior.SetBottomSheetCallback(new BottomSheetCallback(_bottomSheetBehavior, _bottomSheetBehavior.PeekHeight));
            }
            // A single indefinite snackbar is reused: ShowLoadingBar swaps its text and
            // HideLoadingBar dismisses it.
            _loadingSnackBar = Snackbar.Make(view, "Updating...", Snackbar.LengthIndefinite);
            _loadingSnackBar.View.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.Blue)));
            _loadingSnackBar.View.FindViewById<TextView>(Resource.Id.snackbar_text).SetTextColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.White)));

            // A white indeterminate spinner is inserted at index 0 of the snackbar text's parent,
            // so it sits before the message.
            var progressBar = new ProgressBar(Activity, null, global::Android.Resource.Attribute.ProgressBarStyle);
            progressBar.Indeterminate = true;
            progressBar.IndeterminateDrawable.SetColorFilter(new Color(ContextCompat.GetColor(Activity, Resource.Color.White)), PorterDuff.Mode.Multiply);

            ((ViewGroup)_loadingSnackBar.View.FindViewById<TextView>(Resource.Id.snackbar_text).Parent).AddView(progressBar, 0, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));

            _trackLocationFloatingActionButton = view.FindViewById<FloatingActionButton>(Resource.Id.dealershipLocator_locationFloatingActionButton);
            _trackLocationFloatingActionButton.Click += TrackLocationFloatingActionButton_Click;

            _searchLocationButton = view.FindViewById<Button>(Resource.Id.dealershipLocator_searchButton);
            _searchLocationButton.Click += SearchLocationButton_Click;
        }

        void SetMapView(View view, Bundle savedInstanceState)
        {
            _mapView = (MapView)view.FindViewById(Resource.Id.dealershipLocator_mapView);
            // MapView needs OnCreate with the saved state before GetMapAsync; the map itself
            // arrives later in OnMapReady.
            _mapView.OnCreate(savedInstanceState);
            _mapView.GetMapAsync(this);
        }

        void RefreshData(Location location = null, bool zoomToLocation = false)
        {
            // While a request is pending the call is dropped entirely. A null location skips the
            // network call and shows the placeholder row with its start-searching message.
            if (!_isLoading)
            {
                ShowLoadingBar("Updating...");

                if (location != null)
                {
                    // Old markers, circle and line are cleared before the request and redrawn only
                    // on success, so a failure leaves the map empty.
                    _googleMap.Clear();
                    HideSearchButton();

                    // The continuation runs on the UI thread through the captured synchronization
                    // context, which the map and view calls inside it require.
                    eBusinessManager.GetNearbyDealershipList(location.Latitude, location.Longitude, _maxDistance).ContinueWith(result =>
                    {
                        // Exception is the task's AggregateException; its inner exception is the
                        // one reported.
                        if (result.Exception == null)
                        {
                            // The radius circle is _maxDistance converted to meters, centered on
                            // the query point.
                            _googleMap.AddCircle(RenderOverlay(new LatLng(location.Latitude, location.Longitude)));

                            foreach (Dealership dealership in result.Result.Items)
                            {
                                MarkerOptions markerOptions = new MarkerOptions();
                                markerOptions.SetPosition(new LatLng(dealership.Latitude, dealership.Longitude));
                                markerOptions.SetTitle(dealership.Name);
                                markerOptions.SetSnippet(dealership.Address);
                                Marker marker = _googleMap.AddMarker(markerOptions);
                                // The tag carries the dealership ID for InfoWindowClickListener;
                                // the search-point marker gets no tag.
                                marker.Tag = dealership.ID;
                            }

                            // With the my-location layer on, its dot marks the center; otherwise
                            // an azure marker titled with the search text marks it.
                            if (!_googleMap.MyLocationEnabled)
                            {
                                MarkerOptions markerOptions = new MarkerOptions();
                                markerOptions.SetPosition(new LatLng(location.Latitude, location.Longitude));
                                markerOptions.SetTitle(_searchView.Query);
                                markerOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueAzure));
                                _googleMap.AddMarker(markerOptions);
                            }

                            // Moves the camera when asked to or on the first successful load;
                            // _currentLocation still holds the previous center at this point.
                            if (zoomToLocation || _currentLocation == null)
                            {
                                // Zoom levels of 5 or less and 20 or more are reset to 9: a camera
                                // at zoom 3 jumps to 9, one at 12 stays at 12.
                                float zoom = (_googleMap.CameraPosition.Zoom <= 5 || _googleMap.CameraPosition.Zoom >= 20) ? 9 : _googleMap.CameraPosition.Zoom;

                                CameraPosition.Builder builder = new CameraPosition.Builder();
                                builder.Target(new LatLng(location.Latitude, location.Longitude));
                                builder.Zoom(zoom);

                                CameraPosition cameraPosition = builder.Build();
                                _googleMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition));
                            }

                            // Recorded only now, after success, so OnCameraIdle and the filter
                            // menu measure from the last loaded center.
                            _currentLocation = location;
                            ((Customer_DealershipLocator_ListAdapter)_recyclerView.GetAdapter()).UpdateList(result.Result, _currentLocation);
                            // Raises the collapsed sheet so the new results are visible.
                            UpdateBottomSheet();
                        }
                        else
                        {
                            ExceptionHandler.HandleException(Activity, result.Exception.InnerException);
                        }

                        // Runs on both paths and clears _isLoading, so the next request is
                        // accepted.
                        HideLoadingBar();

                    }, TaskScheduler.FromCurrentSynchronizationContext());

                }
                else
                {
                    ((Customer_DealershipLocator_ListAdapter)_recyclerView.GetAdapter()).UpdateList(new DealershipList(), null);
                    UpdateBottomSheet();
                    HideLoadingBar();
                }
            }
        }

        /// <summary>
        /// Called from the empty-results row. It needs an earlier center; without one it just shows
        /// the empty list again.
        /// </summary>
        public void FindNearestDealership()
        {
            if (!_isLoading)
            {
                ShowLoadingBar("Updating...");

                if (_currentLocation != null)
                {
                    _googleMap.Clear();
                    HideSearchButton();

                    eBusinessManager.GetNearestDealership(_currentLocation.Latitude, _currentLocation.Longitude).ContinueWith(result =>
                    {
                        if (result.Exception == null)
                        {
                            Dealership dealership = result.Result;

                            // A faint straight line joins the search center and the dealership.
                            _googleMap.AddPolyline(RenderLine(new LatLng(_currentLocation.Latitude, _currentLocation.Longitude), new LatLng(dealership.Latitude, dealership.Longitude)));

                            MarkerOptions dealershipMarkerOptions = new MarkerOptions();
                            dealershipMarkerOptions.SetPosition(new LatLng(dealership.Latitude, dealership.Longitude));
                            dealershipMarkerOptions.SetTitle(dealership.Name);
                            dealershipMarkerOptions.SetSnippet(dealership.Address);
                            Marker dealerMarker = _googleMap.AddMarker(dealershipMarkerOptions);
                            dealerMarker.Tag = dealership.ID;
                            // Opens the dealer's info window at once; tapping the window opens the
                            // details screen.
                            dealerMarker.ShowInfoWindow();

                            if (!_googleMap.MyLocationEnabled)
                            {
                                MarkerOptions searchLocationMarkerOptions = new MarkerOptions();
                                searchLocationMarkerOptions.SetPosition(new LatLng(_currentLocation.Latitude, _currentLocation.Longitude));
                                searchLocationMarkerOptions.SetTitle(_searchView.Query);
                                searchLocationMarkerOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueAzure));
                                _googleMap.AddMarker(searchLocationMarkerOptions);
                            }

                            LatLngBounds.Builder builder = new LatLngBounds.Builder();
                            builder.Include(new LatLng(dealership.Latitude, dealership.Longitude));
                            builder.Include(new LatLng(_currentLocation.Latitude, _currentLocation.Longitude));
                            LatLngBounds bounds = builder.Build();

                            // Frames both points with 200 pixels of padding.
                            CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, 200);
                            _googleMap.AnimateCamera(cameraUpdate);

                            ((Customer_DealershipLocator_ListAdapter)_recyclerView.GetAdapter()).UpdateList(new DealershipList() { Items = new List<Dealership>() { dealership } }, _currentLocation);
                            // The list then shows just this one dealership.
                            UpdateBottomSheet();
                        }
                        else
                        {
                            ExceptionHandler.HandleException(Activity, result.Exception.InnerException);
                        }

                        HideLoadingBar();

                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    ((Customer_DealershipLocator_ListAdapter)_recyclerView.GetAdapter()).UpdateList(new DealershipList(), null);
                    UpdateBottomSheet();
                    HideLoadingBar();
                }
            }
        }

        /// <summary>
        /// Reads _tempPhoneNumber, which CallDealership sets before calling here directly or
        /// through the permission callback.
        /// </summary>
        public void ShowCallDealershipAlertDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Contact Dealership");
            // A ten-character number is grouped 3-3-4, e.g. 1234567890 becomes (123)-456-7890; any
            // other length is shown as stored.
            builder.SetMessage(string.Format("Call {0}?", _tempPhoneNumber.Length == 10 ? string.Format("({0})-{1}-{2}", _tempPhoneNumber.Substring(0, 3), _tempPhoneNumber.Substring(3, 3), _tempPhoneNumber.Substring(6, 4)) : _tempPhoneNumber));
            builder.SetNegativeButton("CANCEL", (sender, e) => { });
            builder.SetPositiveButton("CALL", (sender, e) =>
            {
                // ActionCall dials at once and requires the CALL_PHONE permission, which is
                // checked before this dialog opens.
                Intent intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + _tempPhoneNumber));
                Activity.StartActivity(intent);
            });
            builder.Show();
        }

        /////////////////////////////////////////////
        /// Utility
        /////////////////////////////////////////////

        void ShowLoadingBar(string title)
        {
            // Each ShowLoadingBar must be followed by HideLoadingBar; otherwise every later
            // request is ignored.
            _isLoading = true;
            _loadingSnackBar.SetText(title);
            _loadingSnackBar.Show();
        }

        void HideLoadingBar()
        {
            _isLoading = false;
            _loadingSnackBar.Dismiss();
        }

        void ShowSearchButton()
        {
            // Checks the current visibility so repeated camera-idle events do not restart the
            // animation.
            if (_searchLocationButton.Visibility == ViewStates.Gone)
            {
                _searchLocationButton.AnimateView(ViewStates.Visible, 1f, 200);
            }
        }

        void HideSearchButton()
        {
            if (_searchLocationButton.Visibility == ViewStates.Visible)
            {
                _searchLocationButton.AnimateView(ViewStates.Gone, 0, 200);
            }
        }

        void UpdateBottomSheet()
        {
            // Only a collapsed sheet is adjusted, so an expanded sheet stays where the user left
            // it; e.g. a 1000 px tall fragment view gives a 400 px peek.
            if (_bottomSheetBehavior != null && _bottomSheetBehavior.State == BottomSheetBehavior.StateCollapsed)
            {
                _bottomSheetBehavior.PeekHeight = (int)(View.Height / 2.5);
            }
        }

        CircleOptions RenderOverlay(LatLng location)
        {
            CircleOptions circleOptions = new CircleOptions();
            Color primaryColor = new Color(ContextCompat.GetColor(Activity, Resource.Color.Cyan));
            circleOptions.InvokeCenter(location);
            // e.g. a 30-mile radius gives 30 / 0.00062137 ≈ 48,280 meters.
            circleOptions.InvokeRadius(_maxDistance / METERS_TO_MILES_CONVERSION);
            // A zero stroke width leaves only the tinted fill.
            circleOptions.InvokeStrokeWidth(0);
            // Both overlays use the cyan color at alpha 25 of 255, about 10 percent opacity.
            circleOptions.InvokeFillColor(Color.Argb(25, primaryColor.R, primaryColor.G, primaryColor.B).ToArgb());

            return circleOptions;
        }

        PolylineOptions RenderLine(LatLng origin, LatLng destination)
        {
            PolylineOptions polylineOptions = new PolylineOptions();
            Color primaryColor = new Color(ContextCompat.GetColor(Activity, Resource.Color.Cyan));
            polylineOptions.Add(origin);
            polylineOptions.Add(destination);
            polylineOptions.InvokeColor(Color.Argb(25, primaryColor.R, primaryColor.G, primaryColor.B).ToArgb());

            return polylineOptions;
        }

        /////////////////////////////////////////////
        /// Events
        /////////////////////////////////////////////

        void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            _searchView.ClearFocus();

            //Handle the search final result
            string query = e.Query.Trim();
            // Queries that are empty or only whitespace are ignored.
            if (query != string.Empty)
            {
                // While another request runs the query is dropped, though focus has already been
                // cleared.
                if (!_isLoading)
                {
                    ShowLoadingBar("Searching...");

                    // Geocodes the text, then continues on the UI thread like RefreshData.
                    GoogleMapsManager.GeocodeAddress(query).ContinueWith(result =>
                    {
                        if (result.Exception == null)
                        {
                            if (result.Result.status == "OK")
                            {
                                // The first address component's short name replaces the typed text
                                // and later titles the search marker.
                                _searchView.SetQuery(result.Result.result.address_component[0].short_name, false);
                                // With the layer off, LocationUpdated no longer replaces the
                                // searched area with the device position.
                                _googleMap.MyLocationEnabled = false;
                                // Cleared by hand so RefreshData's loading guard lets the
                                // follow-up request through; RefreshData then shows the snackbar
                                // again.
                                _isLoading = false;
                                // The provider string is only a label; the coordinates come from
                                // the geocode result.
                                RefreshData(new Location("gps") { Latitude = result.Result.result.geometry.location.lat, Longitude = result.Result.result.geometry.location.lng }, true);
                            }
                            else
                            {
                                ExceptionHandler.HandleError(Activity, "Location Not Found", "Please enter a valid city and state or ZIP code.");
                                HideLoadingBar();
                            }
                        }
                        else
                        {
                            ExceptionHandler.HandleException(Activity, result.Exception.InnerException);
                            HideLoadingBar();
                        }

                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        void PopupMenu_MenuItemClick(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.Menu_Filter_Item_20:
                    _maxDistance = 20;
                    break;
                case Resource.Id.Menu_Filter_Item_30:
                    _maxDistance = 30;
                    break;
                case Resource.Id.Menu_Filter_Item_50:
                    _maxDistance = 50;
                    break;
            }

            // Any item re-runs the query at the last center without moving the camera; an unknown
            // item keeps the old radius but still refreshes.
            RefreshData(_currentLocation, false);
        }

        void LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
            // Live updates drive the map only while it follows the device; after a search or an
            // area search the layer is off and updates are ignored.
            if (_googleMap.MyLocationEnabled)
            {
                RefreshData(e.Location, false);
            }
        }
        
        void TrackLocationFloatingActionButton_Click(object sender, EventArgs e)
        {
            // Both location permissions must be granted. Below Android M there is no runtime
            // request, so a tap without them does nothing.
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    RequestPermissions(new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, PERMISSION_LOCATION_REQUEST_CODE);
                }
            }
            else
            {
                if (!_isLoading)
                {
                    _searchView.SetQuery(string.Empty, false);
                    _googleMap.MyLocationEnabled = true;
                    // Uses FusedLocationManager's last known location; if that is null,
                    // RefreshData shows the placeholder.
                    RefreshData(FusedLocationManager.Instance.LastKnownLocation, true);
                }
            }
        }

        void SearchLocationButton_Click(object sender, EventArgs e)
        {
            if (!_isLoading)
            {
                _searchView.SetQuery(string.Empty, false);
                _googleMap.MyLocationEnabled = false;
                // The camera's current center becomes the query center, and the camera is not
                // moved.
                RefreshData(new Location("gps") { Latitude = _googleMap.CameraPosition.Target.Latitude, Longitude = _googleMap.CameraPosition.Target.Longitude }, false);
            }
        }

        /// <summary>
        /// Runs for each new map, including after view re-creation.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            _googleMap = googleMap;
            _googleMap.UiSettings.CompassEnabled = true;
            _googleMap.UiSettings.MyLocationButtonEnabled = false;
            _googleMap.MyLocationEnabled = _myLocationEnabled;
            _googleMap.UiSettings.MapToolbarEnabled = false;
            _googleMap.MapType = GoogleMap.MapTypeNormal;
            // The listener gets the activity so it can start the details screen.
            _googleMap.SetOnInfoWindowClickListener(new InfoWindowClickListener(Activity));
            _googleMap.SetOnCameraIdleListener(this);
            MapsInitializer.Initialize(Activity);
            
            // A retained fragment with an earlier center redraws that area on the new map.
            if (_currentLocation != null)
            {
                RefreshData(_currentLocation, true);
            }
            else
            {
                // The first load uses the last known location. If there is none, the list shows
                // the placeholder until a permission grant or a search supplies a center.
                RefreshData(FusedLocationManager.Instance.LastKnownLocation, true);

                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted || ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, PERMISSION_LOCATION_REQUEST_CODE);
                    }
                }
                else
                {
                    // Permission is already granted, so turning the layer on lets LocationUpdated
                    // begin refreshing.
                    _googleMap.MyLocationEnabled = true;
                }
            }
        }

        /// <summary>
        /// Shows the search-this-area button once the camera center is farther than the radius from
        /// the last center, e.g. 40,000 m × 0.00062137 ≈ 24.9 miles exceeds a 20-mile radius. With
        /// no center yet the button is always shown.
        /// </summary>
        public void OnCameraIdle()
        {
            if (_currentLocation != null)
            {
                Location cameraTargetLocation = new Location("gps") { Latitude = _googleMap.CameraPosition.Target.Latitude, Longitude = _googleMap.CameraPosition.Target.Longitude };

                if (cameraTargetLocation.DistanceTo(_currentLocation) * METERS_TO_MILES_CONVERSION > _maxDistance)
                {
                    ShowSearchButton();
                }
                else
                {
                    HideSearchButton();
                }
            }
            else
            {
                ShowSearchButton();
            }
        }

        /// <summary>
        /// Opens the dealership details screen when a marker's info window is tapped.
        /// </summary>
        public class InfoWindowClickListener : Java.Lang.Object, GoogleMap.IOnInfoWindowClickListener
        {
            Context _context;

            public InfoWindowClickListener(Context context)
            {
                _context = context;
            }

            public void OnInfoWindowClick(Marker marker)
            {
                int id = General.ConvertStringToInt(marker.Tag?.ToString());
                
                // Only markers tagged with a nonzero dealership ID open details; the search-point
                // marker is added without a tag.
                if (id != 0)
                {
                    Intent newIntent = new Intent(_context, typeof(Customer_DealershipLocationActivity));
                    newIntent.PutExtra("DEALER_ID", id);
                    _context.StartActivity(newIntent);
                }
            }
        }

        /// <summary>
        /// Restores the search-bar-only peek height on every state change, undoing the taller peek
        /// that UpdateBottomSheet sets after results load.
        /// </summary>
        public class BottomSheetCallback : BottomSheetBehavior.BottomSheetCallback
        {
            BottomSheetBehavior _bottomSheetBehavior;
            int _minimumPeekHeight = 0;

            public BottomSheetCallback(BottomSheetBehavior bottomSheetBehavior, int minimumPeekHeight)
            {
                _bottomSheetBehavior = bottomSheetBehavior;
                _minimumPeekHeight = minimumPeekHeight;
            }

            /// <summary>
            /// Slide progress is not used.
            /// </summary>
            public override void OnSlide(View bottomSheet, float slideOffset) { }

            public override void OnStateChanged(View bottomSheet, int newState)
            {
                _bottomSheetBehavior.PeekHeight = _minimumPeekHeight;
            }
        }

        /////////////////////////////////////////////
        /// List
        /////////////////////////////////////////////

        public class Customer_DealershipLocator_ListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// View types: a dealership row, or the single placeholder row shown when the list is
            /// empty.
            /// </summary>
            const int VIEW_ITEM = 0;
            const int VIEW_NO_RESULTS = 1;

            DealershipList _dealershipList;
            Customer_DealershipLocatorFragment _fragment;
            Location _currentLocation;

            public Customer_DealershipLocator_ListAdapter(Customer_DealershipLocatorFragment fragment)
            {
                _dealershipList = new DealershipList();
                _fragment = fragment;
            }

            public void UpdateList(DealershipList list, Location location)
            {
                // Counts include the placeholder: going from an empty list to 3 dealerships
                // removes 1 row and inserts 3.
                int originalLayoutCount = _dealershipList.Items.Count == 0 ? 1 : _dealershipList.Items.Count;
                int newLayoutCount = list.Items.Count == 0 ? 1 : list.Items.Count;

                _dealershipList = list;
                _currentLocation = location;

                // Every row is removed and re-inserted rather than diffed, so all visible rows
                // rebind.
                base.NotifyItemRangeRemoved(0, originalLayoutCount);
                base.NotifyItemRangeInserted(0, newLayoutCount);
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder vh;

                if (viewType == VIEW_ITEM)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_DealershipLocator_Item, parent, false);
                    // The holder gets position-based callbacks for a row tap, a call and
                    // directions.
                    vh = new Customer_DealershipLocator_ItemViewHolder(view, OnClick, CallDealership, DirectionsToDealership);
                }
                else
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_DealershipLocator_NoResults, parent, false);
                    vh = new Customer_DealershipLocator_NoResultsViewHolder(view);
                }

                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Compares exact types, so a subclass of either holder would bind nothing.
                if (holder.GetType() == typeof(Customer_DealershipLocator_ItemViewHolder))
                {
                    Customer_DealershipLocator_ItemViewHolder itemViewHolder = holder as Customer_DealershipLocator_ItemViewHolder;
                    Dealership dealership = _dealershipList.Items[position];
                    itemViewHolder.UpdateViews(_fragment.Activity, dealership);
                }
                else if (holder.GetType() == typeof(Customer_DealershipLocator_NoResultsViewHolder))
                {
                    Customer_DealershipLocator_NoResultsViewHolder noResults = holder as Customer_DealershipLocator_NoResultsViewHolder;

                    // A null location means nothing has loaded yet, so the nearest-dealership
                    // button is hidden.
                    if (_currentLocation == null)
                    {
                        noResults.noResultsTextView.Text = "Start by searching an area.  You can also turn on location permissions to search your current location.";
                        noResults.searchButton.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        noResults.noResultsTextView.Text = "No results found in this area";
                        noResults.searchButton.Visibility = ViewStates.Visible;
                    }

                    // Detaches before attaching, so a recycled holder keeps just one handler.
                    noResults.searchButton.Click -= SearchButton_Click;
                    noResults.searchButton.Click += SearchButton_Click;
                }
            }

            /// <summary>
            /// Never zero: an empty list reports one row, for the placeholder.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    int count = 0;
                    if (_dealershipList.Items.Count == 0)
                    {
                        count = 1;
                    }
                    else
                    {
                        count = _dealershipList.Items.Count;
                    }

                    return count;
                }
            }

            /// <summary>
            /// The type depends only on whether the list is empty, matching ItemCount.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                int type = 0;

                if (_dealershipList.Items.Count == 0)
                {
                    type = VIEW_NO_RESULTS;
                }
                else
                {
                    type = VIEW_ITEM;
                }

                return type;
            }

            /// <summary>
            /// Positions index the current list, so they match only rows bound since the latest
            /// UpdateList.
            /// </summary>
            void OnClick(int position)
            {
                Dealership dealership = _dealershipList.Items[position];
                Intent newIntent = new Intent(_fragment.Activity, typeof(Customer_DealershipLocationActivity));
                newIntent.PutExtra("DEALER_ID", dealership.ID);
                _fragment.Activity.StartActivity(newIntent);
            }

            void CallDealership(int position)
            {
                Dealership dealership = _dealershipList.Items[position];
                // Stored on the fragment because the dialog may open later, from
                // OnRequestPermissionsResult.
                _fragment._tempPhoneNumber = dealership.Phone;

                if (ContextCompat.CheckSelfPermission(_fragment.Activity, Android.Manifest.Permission.CallPhone) == Permission.Granted)
                {
                    _fragment.ShowCallDealershipAlertDialog();
                }
                else
                {
                    // Below Android M there is no runtime prompt, so the tap does nothing without
                    // the permission.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        _fragment.RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, PERMISSION_CALL_PHONE_REQUEST_CODE);
                    }
                }
            }

            void DirectionsToDealership(int position)
            {
                Dealership dealership = _dealershipList.Items[position];
                // The invariant culture keeps a dot as the decimal separator, e.g. 41.5 rather
                // than 41,5, in the daddr coordinates.
                string directionsUrl = string.Format(CultureInfo.InvariantCulture, "http://maps.google.com/maps?daddr={0},{1}", dealership.Latitude, dealership.Longitude);
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(directionsUrl));
                _fragment.Activity.StartActivity(intent);
            }

            void SearchButton_Click(object sender, EventArgs e)
            {
                // The empty-results button looks up the single closest dealership to the last
                // center.
                _fragment.FindNearestDealership();
            }
        }
    }
}
