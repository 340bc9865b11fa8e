// Stand-in of Android.OS, Android.Net, Android.Util, Android.Text, Android.Webkit, Android.Provider,
// Android.Locations, Android.Manifest and the framework's Android.Resource ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Attribute { public const int ProgressBarStyle = 16842871; }
        public static class Id { public const int Content = 16908290; public const int Home = 16908332; }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26 }

    public static class Build
    {
        /// <summary>
        /// Always Oreo in this stub, whatever the device.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.O; }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        internal void Put(string key, object value) => _values[key] = value;
        internal object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;
        internal void PutAll(Bundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }
        internal void Remove(string key) => _values.Remove(key);
        public ICollection<string> KeySet() => _values.Keys;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);
        public string GetString(string key) => Get(key) as string;
        /// <summary>
        /// A key holding a non-int value also gives 0 here, where Android logs a type warning and
        /// gives the default.
        /// </summary>
        public int GetInt(string key) => Get(key) is int i ? i : 0;
        public bool GetBoolean(string key) => Get(key) is bool b && b;
    }

    public class Message : Java.Lang.Object { }

}

// Namespaces the app imports without using a type of them.
namespace Android.Database { public interface ICursor : Android.Runtime.IJavaObject { } }
namespace Java.Text { public class SimpleDateFormat : Java.Lang.Object { } }

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string _text;
        internal string LocalFile { get; }
        Uri(string text, string localFile) { _text = text; LocalFile = localFile; }
        public static Uri Parse(string text) => new Uri(text, text.StartsWith("file://") ? text.Substring(7) : null);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        internal static Uri ForFile(string text, string localFile) => new Uri(text, localFile);
        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
        public string Path => LocalFile ?? new System.Uri(_text).AbsolutePath;
        public override string ToString() => _text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => StandIn.Device.NetworkOn;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => StandIn.Device.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject { }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values here, not read from a real display.
        /// </summary>
        public float Density => 2f;
        public int WidthPixels => StandIn.Device.LargeScreen ? 1600 : 1080;
    }

    public static class TypedValue
    {
        /// <summary>
        /// Sp is scaled by Density alone here, ignoring the user's font scale that Android applies
        /// through ScaledDensity; units other than Px are all treated as Dip.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Android.Text
{
    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }
    [Flags] public enum SpanTypes { ExclusiveExclusive = 33, InclusiveExclusive = 17 }

    public interface ISpanned : Java.Lang.ICharSequence { }
    public interface IEditable : ISpanned { }

    class Spanned : Java.Lang.String, ISpanned, IEditable
    {
        public Spanned(string text) : base(text) { }
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            // Only line breaks survive: tags are stripped and entities decoded into plain text,
            // whereas Android builds styled spans and paragraph spacing.
            var text = Regex.Replace(source ?? string.Empty, @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            return new Spanned(System.Net.WebUtility.HtmlDecode(text));
        }
    }

    public class SpannableStringBuilder : Java.Lang.Object, ISpanned
    {
        readonly System.Text.StringBuilder _text = new System.Text.StringBuilder();
        public SpannableStringBuilder() { }
        public SpannableStringBuilder(string text) { _text.Append(text); }
        public SpannableStringBuilder Append(string text) { _text.Append(text); return this; }
        /// <summary>
        /// Spans are ignored; the text stays plain.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public int Length() => _text.Length;
        public override string ToString() => _text.ToString();
    }

    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    internal static class Editables
    {
        internal static IEditable Of(string text) => new Spanned(text);
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object { public StyleSpan(Android.Graphics.TypefaceStyle style) { } }
    public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Android.Graphics.Color color) { } }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// A small fixed table, so most types Android knows give null here.
        /// </summary>
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            { "pdf", "application/pdf" }, { "png", "image/png" }, { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" },
            { "gif", "image/gif" }, { "txt", "text/plain" }, { "mp4", "video/mp4" }, { "doc", "application/msword" },
        };
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        /// <summary>
        /// Unlike Android, a query or fragment after the file name stays in the result, and the
        /// extension is lowercased.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url) => System.IO.Path.GetExtension(url ?? string.Empty).TrimStart('.').ToLowerInvariant();
        public string GetExtensionFromMimeType(string mimeType) => Types.FirstOrDefault(t => t.Value == mimeType).Key;
        public string GetMimeTypeFromExtension(string extension) => Types.TryGetValue(extension.ToLowerInvariant(), out var t) ? t : null;
        internal static string MimeOf(string extension) => Singleton.GetMimeTypeFromExtension(extension.TrimStart('.')) ?? "application/octet-stream";
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
                public static class InterfaceConsts
                {
                    public const string Title = "title";
                    public const string Description = "description";
                }
            }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Great-circle distance in metres (haversine).</summary>
        public float DistanceTo(Location dest)
        {
            const double R = 6371000;
            double dLat = (dest.Latitude - Latitude) * Math.PI / 180, dLng = (dest.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Latitude * Math.PI / 180) * Math.Cos(dest.Latitude * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return (float)(R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }
}
