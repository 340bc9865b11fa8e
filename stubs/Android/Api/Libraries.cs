// Stand-in of the bound libraries: Google Play services (common, maps, location, vision), Firebase and
// Syncfusion (chart, barcode). They keep what the app gives them so the screen can print it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Always reports Success in this stub, while Google Play services returns an error code
        /// when the services are missing, disabled or out of date.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
        public Android.App.Dialog GetErrorDialog(Android.App.Activity activity, int errorCode, int requestCode) => new Android.App.Dialog(activity);
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }

    public class GoogleApiClient : Java.Lang.Object
    {
        readonly IConnectionCallbacks _callbacks;
        GoogleApiClient(IConnectionCallbacks callbacks) { _callbacks = callbacks; }
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Connecting always succeeds here and posts OnConnected with a null hint; the failure
        /// listener given to the Builder is never called, unlike the real client.
        /// </summary>
        public void Connect() { IsConnected = true; Device.Post(() => _callbacks?.OnConnected(null)); }
        public void Disconnect() { IsConnected = false; }

        public class Builder : Java.Lang.Object
        {
            readonly IConnectionCallbacks _callbacks;
            public Builder(Context context, IConnectionCallbacks callbacks, IOnConnectionFailedListener failed) { _callbacks = callbacks; }
            /// <summary>
            /// The API is ignored; every client built here connects the same way.
            /// </summary>
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => new GoogleApiClient(_callbacks);
        }

        public interface IConnectionCallbacks : Android.Runtime.IJavaObject
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener : Android.Runtime.IJavaObject
        {
            void OnConnectionFailed(Android.Gms.Common.ConnectionResult result);
        }
    }
}

namespace Android.Gms.Location
{
    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityBalancedPowerAccuracy = 102;
        /// <summary>
        /// Priority and both intervals are ignored in this stub; updates arrive when the device
        /// location changes, not on the requested schedule.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
    }

    public interface IFusedLocationProviderApi
    {
        void RequestLocationUpdates(Android.Gms.Common.Apis.GoogleApiClient client, LocationRequest request, ILocationListener listener);
        void RemoveLocationUpdates(Android.Gms.Common.Apis.GoogleApiClient client, ILocationListener listener);
    }

    /// <summary>Reports the device's location (a device setting, moved by the location command).</summary>
    public static class LocationServices
    {
        public static Android.Gms.Common.Apis.Api API { get; } = new Android.Gms.Common.Apis.Api();
        public static IFusedLocationProviderApi FusedLocationApi { get; } = new Fused();

        class Fused : IFusedLocationProviderApi
        {
            readonly Dictionary<ILocationListener, Action> _listeners = new Dictionary<ILocationListener, Action>();
            public void RequestLocationUpdates(Android.Gms.Common.Apis.GoogleApiClient client, LocationRequest request, ILocationListener listener)
            {
                RemoveLocationUpdates(client, listener);
                Action report = () => Device.Post(() => listener.OnLocationChanged(new Android.Locations.Location("fused") { Latitude = Device.Latitude, Longitude = Device.Longitude }));
                _listeners[listener] = report;
                Device.LocationChanged += report;
                report();
            }
            public void RemoveLocationUpdates(Android.Gms.Common.Apis.GoogleApiClient client, ILocationListener listener)
            {
                if (_listeners.TryGetValue(listener, out var report)) { Device.LocationChanged -= report; _listeners.Remove(listener); }
            }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.####},{Longitude:0.####}");
    }

    public class LatLngBounds : Java.Lang.Object
    {
        internal LatLngBounds(LatLng sw, LatLng ne) { Southwest = sw; Northeast = ne; }
        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        /// <summary>
        /// A plain average of the corners, so bounds that cross the 180th meridian get a center on
        /// the wrong side, unlike the library, which handles that case.
        /// </summary>
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        public class Builder : Java.Lang.Object
        {
            readonly List<LatLng> _points = new List<LatLng>();
            public Builder Include(LatLng point) { _points.Add(point); return this; }
            public LatLngBounds Build() => new LatLngBounds(new LatLng(_points.Min(p => p.Latitude), _points.Min(p => p.Longitude)), new LatLng(_points.Max(p => p.Latitude), _points.Max(p => p.Longitude)));
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        internal CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        public LatLng Target { get; }
        public float Zoom { get; }

        public class Builder : Java.Lang.Object
        {
            LatLng _target = new LatLng(0, 0);
            float _zoom;
            public Builder Target(LatLng target) { _target = target; return this; }
            public Builder Zoom(float zoom) { _zoom = zoom; return this; }
            public CameraPosition Build() => new CameraPosition(_target, _zoom);
        }
    }

    public class BitmapDescriptor : Java.Lang.Object { }

    public static class BitmapDescriptorFactory
    {
        public const float HueAzure = 210f;
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor();
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor();
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position; internal string Title, Snippet;
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        /// <summary>
        /// The icon is dropped; markers here keep only position, title and snippet.
        /// </summary>
        public MarkerOptions SetIcon(BitmapDescriptor icon) => this;
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options) { Position = options.Position; Title = options.Title; Snippet = options.Snippet; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public Java.Lang.Object Tag { get; set; }
        internal bool InfoWindowShown;
        public void ShowInfoWindow() { InfoWindowShown = true; }
        /// <summary>
        /// Does nothing in this stub: the marker stays in its map's Markers list and in the
        /// description, while the library removes it from the map.
        /// </summary>
        public void Remove() { }
    }

    public class CircleOptions : Java.Lang.Object
    {
        internal LatLng Center; internal double Radius;
        public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
        public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
        public CircleOptions InvokeStrokeWidth(float width) => this;
        public CircleOptions InvokeFillColor(int color) => this;
    }

    public class Circle : Java.Lang.Object { }

    public class PolylineOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
        public PolylineOptions InvokeColor(int color) => this;
    }

    public class Polyline : Java.Lang.Object { }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public static class MapsInitializer
    {
        /// <summary>
        /// Always returns 0 without initializing anything.
        /// </summary>
        public static int Initialize(Context context) => 0;
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal Func<CameraPosition, CameraPosition> Apply;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate { Apply = _ => position };
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate { Apply = p => new CameraPosition(latLng, p.Zoom) };
        /// <summary>
        /// Padding is ignored and the zoom is kept, so the camera only moves to the center of the
        /// bounds, while the library picks a zoom that fits the whole bounds on screen.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate { Apply = p => new CameraPosition(bounds.Center, p.Zoom) };
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool CompassEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
    }

    /// <summary>Keeps its markers, shapes and camera; moving the camera (the device's map command) tells the idle listener.</summary>
    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        internal readonly List<Marker> Markers = new List<Marker>();
        internal int Circles, Polylines;
        IOnInfoWindowClickListener _infoWindowClick;
        IOnCameraIdleListener _cameraIdle;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(Device.Latitude, Device.Longitude), 10);
        public UiSettings UiSettings { get; } = new UiSettings();
        public int MapType { get; set; }
        public bool MyLocationEnabled { get; set; }

        public Marker AddMarker(MarkerOptions options) { var m = new Marker(options); Markers.Add(m); return m; }
        public Circle AddCircle(CircleOptions options) { Circles++; return new Circle(); }
        public Polyline AddPolyline(PolylineOptions options) { Polylines++; return new Polyline(); }
        public void Clear() { Markers.Clear(); Circles = 0; Polylines = 0; }
        public void AnimateCamera(CameraUpdate update)
        {
            // The camera jumps at once with no animation; the idle listener is still told on a
            // later pass.
            CameraPosition = update.Apply(CameraPosition);
            Device.Post(() => _cameraIdle?.OnCameraIdle());
        }
        public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener) { _infoWindowClick = listener; }
        public void SetOnCameraIdleListener(IOnCameraIdleListener listener) { _cameraIdle = listener; }
        internal void ClickInfoWindow(Marker marker) => _infoWindowClick?.OnInfoWindowClick(marker);

        public interface IOnInfoWindowClickListener : Android.Runtime.IJavaObject { void OnInfoWindowClick(Marker marker); }
        public interface IOnCameraIdleListener : Android.Runtime.IJavaObject { void OnCameraIdle(); }
    }

    public class MapView : Android.Widget.FrameLayout
    {
        internal readonly GoogleMap Map = new GoogleMap();
        public MapView(Context context) : base(context) { }
        public MapView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The lifecycle calls below are empty here; the map works without them.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }
        public void OnLowMemory() { }
        public void OnSaveInstanceState(Bundle outState) { }
        public void GetMapAsync(IOnMapReadyCallback callback) => Device.Post(() => callback.OnMapReady(Map));
        internal override string Describe() =>
            "map " + Map.CameraPosition.Target + (Map.Circles > 0 ? ", circle" : "") + (Map.Polylines > 0 ? ", route" : "") +
            string.Concat(Map.Markers.Select((m, i) => "\n  marker " + i + ": " + m.Title + (m.Snippet != null ? " - " + m.Snippet : "") + " @" + m.Position));
    }
}

namespace Android.Gms.Vision
{
    /// <summary>Frames come from the device's camera command: each text shown to it is one detected barcode.</summary>
    public class Detector : Java.Lang.Object
    {
        IProcessor _processor;
        public void SetProcessor(IProcessor processor) { _processor = processor; }
        /// <summary>
        /// Does nothing here; a released detector still hands detections to its processor.
        /// </summary>
        public void Release() { }
        internal void Detect(Android.Gms.Vision.Barcodes.Barcode barcode) => _processor?.ReceiveDetections(new Detections(barcode));

        public interface IProcessor : Android.Runtime.IJavaObject
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            /// <summary>
            /// Each Detections holds exactly one item, at key 0.
            /// </summary>
            internal Detections(Java.Lang.Object item) { DetectedItems = new Android.Util.SparseArray(); DetectedItems.Append(0, item); }
            public Android.Util.SparseArray DetectedItems { get; }
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        internal static CameraSource Running;
        readonly Detector _detector;
        CameraSource(Detector detector) { _detector = detector; }
        /// <summary>
        /// The holder is ignored and nothing is drawn; starting only makes this source the one Show
        /// is sent to.
        /// </summary>
        public CameraSource Start(ISurfaceHolder holder) { Running = this; Device.CameraStarted(); return this; }
        public void Stop() { if (Running == this) Running = null; }
        public void Release() => Stop();
        internal void Show(string text) =>
            System.Threading.Tasks.Task.Run(() => _detector.Detect(new Android.Gms.Vision.Barcodes.Barcode { RawValue = text, DisplayValue = text, BoundingBox = new Android.Graphics.Rect(0, 0, 100, 100) }));

        public class Builder : Java.Lang.Object
        {
            readonly Detector _detector;
            public Builder(Context context, Detector detector) { _detector = detector; }
            public CameraSource Build() => new CameraSource(_detector);
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class Barcode : Java.Lang.Object
    {
        public string RawValue { get; set; }
        public string DisplayValue { get; set; }
        public Android.Graphics.Rect BoundingBox { get; set; }
    }

    public class BarcodeDetector : Detector
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public BarcodeDetector Build() => new BarcodeDetector();
        }
    }
}

namespace Android.Util
{
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, Java.Lang.Object> _items = new SortedDictionary<int, Java.Lang.Object>();
        public void Append(int key, Java.Lang.Object value) => _items[key] = value;
        public int Size() => _items.Count;
        public Java.Lang.Object ValueAt(int index) => _items.Values.ElementAt(index);
    }
}

namespace Android.Views
{
    public interface ISurfaceHolder : Android.Runtime.IJavaObject
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
    {
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>Its surface is made on the pass after a callback is added.</summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { Holder = new SurfaceHolder(); }
        public SurfaceView(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        public ISurfaceHolder Holder { get; }
        internal override string Describe() => "(camera preview)";

        class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            /// <summary>
            /// Only SurfaceCreated is ever called, once per added callback; SurfaceChanged and
            /// SurfaceDestroyed never come, while Android also reports size changes and
            /// destruction.
            /// </summary>
            public void AddCallback(ISurfaceHolderCallback callback) => Device.Post(() => callback.SurfaceCreated(this));
        }
    }
}

namespace Android.Graphics
{
    public enum Format { Unknown = 0, Rgba8888 = 1 }
}

namespace Firebase.Iid
{
    /// <summary>Hands the device a push token (the device's own, made once and kept in its data folder).</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token => Device.PushToken;
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        /// <summary>
        /// Never called by this stub; the token never changes.
        /// </summary>
        public virtual void OnTokenRefresh() { }
    }
}

namespace Com.Syncfusion.Charts.Enums
{
    public enum Visibility { Visible, Gone }
    public enum Orientation { Horizontal, Vertical }
}

namespace Com.Syncfusion.Charts
{
    using Com.Syncfusion.Charts.Enums;

    public enum LabelPlacement { OnTicks, BetweenTicks }
    public enum NumericalPadding { Auto, None, Round, Additional }
    public enum DataMarkerPosition { Auto, Bottom, Center, Top }
    public enum ChartDock { Bottom, Top, Left, Right }
    public enum ChartLegendIcon { Circle, Rectangle }
    public enum CircularSeriesDataMarkerPosition { Inside, Outside, OutsideExtended }
    public enum ConnectorType { Line, Bezier }
    public enum ChartColorPalette { Metro, Custom }

    public class ObservableArrayList : Java.Lang.Object
    {
        internal readonly List<Java.Lang.Object> Items = new List<Java.Lang.Object>();
        public bool Add(Java.Lang.Object item) { Items.Add(item); return true; }
    }

    public class ChartDataPoint : Java.Lang.Object
    {
        public ChartDataPoint(string x, int y) { X = x; Y = y.ToString(); }
        public ChartDataPoint(string x, float y) { X = x; Y = y.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public ChartDataPoint(string x, double y) { X = x; Y = y.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public ChartDataPoint(Java.Lang.Object x, Java.Lang.Object y) { X = x?.ToString(); Y = y?.ToString(); }
        internal string X { get; }
        internal string Y { get; }
    }

    public class ChartTitle : Java.Lang.Object
    {
        public string Text { get; set; }
        public float TextSize { get; set; }
        public Android.Views.TextAlignment TextAlignment { get; set; }
    }

    public class ChartLegend : Java.Lang.Object
    {
        public Visibility Visibility { get; set; } = Visibility.Gone;
        public bool ToggleSeriesVisibility { get; set; }
        public ChartDock DockPosition { get; set; }
        public Orientation Orientation { get; set; }
    }

    public class ChartLabelStyle : Java.Lang.Object
    {
        public float TextSize { get; set; }
        public string LabelFormat { get; set; }
        public int TextColor { get; set; }
    }

    public class ChartAxis : Java.Lang.Object
    {
        public ChartLabelStyle LabelStyle { get; } = new ChartLabelStyle();
    }

    public class CategoryAxis : ChartAxis
    {
        public LabelPlacement LabelPlacement { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public double Minimum { get; set; }
        public NumericalPadding RangePadding { get; set; }
    }

    public class ChartDataMarker : Java.Lang.Object
    {
        public bool ShowLabel { get; set; }
        public ChartLabelStyle LabelStyle { get; } = new ChartLabelStyle();
    }

    public class ChartColorModel : Java.Lang.Object
    {
        public ChartColorPalette ColorPalette { get; set; }
        public IList<Java.Lang.Integer> CustomColors { get; set; }
    }

    public abstract class ChartSeries : Java.Lang.Object
    {
        public Java.Lang.Object DataSource { get; set; }
        public int Color { get; set; }
        public ChartDataMarker DataMarker { get; } = new ChartDataMarker();
        public ChartLegendIcon LegendIcon { get; set; }
        internal IEnumerable<ChartDataPoint> Points => (DataSource as ObservableArrayList)?.Items.OfType<ChartDataPoint>() ?? Enumerable.Empty<ChartDataPoint>();
    }

    public abstract class CartesianSeries : ChartSeries
    {
        public DataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class ColumnSeries : CartesianSeries { }
    public class BarSeries : CartesianSeries { }

    public class PieSeries : ChartSeries
    {
        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public bool SmartLabelsEnabled { get; set; }
        public ConnectorType ConnectorType { get; set; }
        public ChartColorModel ColorModel { get; } = new ChartColorModel();
    }

    public class SfChart : Android.Widget.FrameLayout
    {
        public SfChart(Context context) : base(context) { }
        public SfChart(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ChartTitle Title { get; } = new ChartTitle();
        public ChartLegend Legend { get; } = new ChartLegend();
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public IList<ChartSeries> Series { get; } = new List<ChartSeries>();
        internal override string Describe() =>
            "chart" + (string.IsNullOrEmpty(Title.Text) ? "" : " " + Title.Text) + (Legend.Visibility == Com.Syncfusion.Charts.Enums.Visibility.Visible ? " (legend)" : "") +
            string.Concat(Series.Select(s => "\n  " + s.GetType().Name + ": " + string.Join(", ", s.Points.Select(p => p.X + "=" + p.Y))));
    }
}

namespace Com.Syncfusion.Barcode.Enums
{
    public enum BarcodeSymbolType { QRBarcode, Code128 }
}

namespace Com.Syncfusion.Barcode
{
    public class QRBarcodeSettings : Java.Lang.Object
    {
        public float XDimension { get; set; }
    }

    public class SfBarcode : Android.Views.View
    {
        public SfBarcode(Context context) : base(context) { }
        public string Text { get; set; }
        public Com.Syncfusion.Barcode.Enums.BarcodeSymbolType Symbology { get; set; }
        public float TextSize { get; set; }
        public QRBarcodeSettings SymbologySettings { get; set; }
        internal override string Describe() => Symbology + " " + Text;
    }
}
