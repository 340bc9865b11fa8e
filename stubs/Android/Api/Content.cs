// Stand-in of Android.Content (contexts, intents, preferences, content resolver) and Android.Content.PM/.Res.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 32768 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, NoHistory = 0x40000000, ClearTop = 0x4000000, NewTask = 0x10000000, ClearTask = 0x8000, SingleTop = 0x20000000 }

    public enum TrimMemory { UiHidden = 20, Background = 40, Complete = 80 }

    public interface IComponentCallbacks : Android.Runtime.IJavaObject
    {
        void OnConfigurationChanged(Android.Content.Res.Configuration newConfig);
        void OnLowMemory();
    }

    public interface IComponentCallbacks2 : IComponentCallbacks
    {
        void OnTrimMemory(TrimMemory level);
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;
        public string PackageName => StandIn.Resources.PackageName;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public ContentResolver ContentResolver => ContentResolver.Instance;
        public Java.IO.File FilesDir => Dir("files");
        public string GetString(int resId) => Resources.GetString(resId);

        static Java.IO.File Dir(string name)
        {
            var path = Path.Combine(StandIn.Device.DataFolder, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual void StartActivity(Intent intent) => Activities.Start(intent, this, -1);

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        /// <summary>
        /// The mode is ignored and each call builds a new object over the same JSON file; Android
        /// caches one instance per name in memory.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);
    }

    public class ContextWrapper : Context { }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept as one JSON file a name in the device's data folder, so they survive a restart.</summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object Lock = new object();
        readonly string _file;
        public SharedPreferences(string name) { _file = Path.Combine(StandIn.Device.DataFolder, "shared_prefs", name + ".json"); }

        internal Dictionary<string, JsonElement> Read()
        {
            lock (Lock)
                return File.Exists(_file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file)) : new Dictionary<string, JsonElement>();
        }
        internal void Write(Dictionary<string, JsonElement> values)
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                File.WriteAllText(_file, JsonSerializer.Serialize(values));
            }
        }
        public ISharedPreferencesEditor Edit() => new Editor(this);
        /// <summary>
        /// A value stored under another type gives defValue in this stub; Android throws a
        /// ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defValue;
        public int GetInt(string key, int defValue) => Read().TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defValue;
        public bool GetBoolean(string key, bool defValue) => Read().TryGetValue(key, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : defValue;
        public bool Contains(string key) => Read().ContainsKey(key);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly List<Action<Dictionary<string, JsonElement>>> _changes = new List<Action<Dictionary<string, JsonElement>>>();
            public Editor(SharedPreferences prefs) { _prefs = prefs; }
            ISharedPreferencesEditor Put(string key, object value) { _changes.Add(d => d[key] = JsonSerializer.SerializeToElement(value)); return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { _changes.Add(d => d.Remove(key)); return this; }
            public ISharedPreferencesEditor Clear() { _changes.Add(d => d.Clear()); return this; }
            /// <summary>
            /// Changes are applied in the order they were queued, so a Clear after a Put wipes that
            /// Put; Android always runs clear first at commit, whatever the call order.
            /// </summary>
            public bool Commit()
            {
                var values = _prefs.Read();
                foreach (var c in _changes) c(values);
                _prefs.Write(values);
                return true;
            }
            /// <summary>
            /// Writing happens synchronously on the calling thread; Android's apply updates memory
            /// at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    public interface IParcelable : Android.Runtime.IJavaObject { }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        readonly List<string> _categories = new List<string>();

        public Intent() { Extras = new Bundle(); }
        public Intent(string action) : this() { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }
        public Intent(Context context, Type type) : this() { ComponentType = type; }
        /// <summary>
        /// Unlike Android, whose copy constructor also copies the categories, this copy leaves
        /// _categories empty, and it shares the Data Uri and the values put in Extras with the
        /// source intent.
        /// </summary>
        public Intent(Intent other) : this()
        {
            Action = other.Action; Data = other.Data; Type = other.Type; ComponentType = other.ComponentType; Flags = other.Flags;
            Extras.PutAll(other.Extras);
        }

        internal System.Type ComponentType { get; private set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; }

        public Intent SetClass(Context context, System.Type type) { ComponentType = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// Categories go into a list here, so adding one twice keeps both; Android keeps categories
        /// in a set.
        /// </summary>
        public Intent AddCategory(string category) { _categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras.Put(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int i ? i : defaultValue;
        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public void RemoveExtra(string name) => Extras.Remove(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras.Put(ExtraIntent, target);
            chooser.Extras.Put(ExtraTitle, title);
            return chooser;
        }

        /// <summary>How the device prints an intent it does not run.</summary>
        internal string Describe()
        {
            var parts = new List<string> { Action ?? "(no action)" };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            if (_categories.Count > 0) parts.Add(string.Join(",", _categories));
            if (Flags != 0) parts.Add("flags=" + Flags);
            foreach (var key in Extras.KeySet().OrderBy(k => k, StringComparer.Ordinal))
            {
                var value = Extras.Get(key);
                var text = value is Intent inner ? "[" + inner.Describe() + "]" : value is string[] a ? string.Join(",", a) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                parts.Add(key + "=" + text);
            }
            return string.Join(" ", parts);
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public void Put(string key, string value) => Values[key] = value;
    }

    /// <summary>Content Uris stand for files in the device's data folder (or files the device was given).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public string GetType(Android.Net.Uri uri) => Android.Webkit.MimeTypeMap.MimeOf(Path.GetExtension(uri.LocalFile ?? uri.ToString()));
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.LocalFile);
        /// <summary>
        /// The url and values are ignored, and an empty .jpg is always created under the media
        /// folder; Android inserts a row through the matching provider.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var dir = Path.Combine(StandIn.Device.DataFolder, "media");
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "IMG_" + DateTime.Now.Ticks + ".jpg");
            File.WriteAllBytes(file, new byte[0]);
            return Android.Net.Uri.ForFile("content://media/external/images/media/" + Path.GetFileName(file), file);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public string PackageName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        public const string FeatureCameraAny = "android.hardware.camera.any";
        /// <summary>
        /// Reports only the camera-any feature, whatever the host has; Android reports the features
        /// the device really declares.
        /// </summary>
        public bool HasSystemFeature(string name) => name == FeatureCameraAny;
        /// <summary>
        /// Any package name succeeds with the app's own version, and flags are ignored; Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            new PackageInfo { PackageName = packageName, VersionName = StandIn.Resources.VersionName, VersionCode = StandIn.Resources.VersionCode };
    }
}
