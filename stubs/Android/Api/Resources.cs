// Stand-in of the APK's resources: the generated Resource class and the XML files embedded in the app assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn
{
    public static class Resources
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        static Assembly _app;
        static readonly Dictionary<int, (string kind, string name)> _byId = new Dictionary<int, (string, string)>();
        static readonly Dictionary<(string kind, string name), int> _byName = new Dictionary<(string, string), int>();
        static readonly Dictionary<string, XElement> _values = new Dictionary<string, XElement>();
        internal static string PackageName = "app";
        internal static string VersionName = "1.0";
        internal static int VersionCode = 1;

        internal static void Load(Assembly app)
        {
            _app = app;
            _byId.Clear(); _byName.Clear(); _values.Clear();
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in resource.GetNestedTypes())
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    var id = (int)f.GetRawConstantValue();
                    _byId[id] = (kind.Name, f.Name);
                    _byName[(kind.Name, f.Name)] = id;
                }
            foreach (var name in app.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values")).OrderBy(n => n, StringComparer.Ordinal))
                foreach (var e in Load(name).Root.Elements())
                {
                    var key = e.Attribute("name")?.Value;
                    if (key == null) continue;
                    var kind = e.Name.LocalName == "item" ? e.Attribute("type")?.Value : e.Name.LocalName;
                    _values[kind + "/" + key] = e;
                }
            var manifest = app.GetManifestResourceNames().Contains("AndroidManifest.xml") ? Load("AndroidManifest.xml").Root : null;
            if (manifest != null)
            {
                PackageName = manifest.Attribute("package")?.Value ?? PackageName;
                VersionName = manifest.Attribute(AndroidNs + "versionName")?.Value ?? VersionName;
                VersionCode = int.TryParse(manifest.Attribute(AndroidNs + "versionCode")?.Value, out var code) ? code : VersionCode;
            }
        }

        static XDocument Load(string name)
        {
            using (var stream = _app.GetManifestResourceStream(name)) return XDocument.Load(stream);
        }

        internal static Stream Open(string name) => _app.GetManifestResourceStream(name);

        public static string NameOfId(int id) => _byId.TryGetValue(id, out var n) ? n.name : id == Android.Resource.Id.Content ? "content" : id == Android.Resource.Id.Home ? "home" : null;
        internal static string NameOf(int id, string kind) =>
            _byId.TryGetValue(id, out var n) && n.kind == kind ? n.name : throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + kind + ")");
        public static int IdOf(string kind, string name) => _byName.TryGetValue((kind, name.Replace('.', '_')), out var id) ? id : 0;

        /// <summary>The XML of a file resource (layout, menu, anim, xml); the large-screen folder is preferred on a large device.</summary>
        internal static XElement File(string folder, int id)
        {
            var kind = folder == "layout" ? "Layout" : folder == "menu" ? "Menu" : folder == "anim" ? "Animation" : folder == "xml" ? "Xml" : "Drawable";
            var name = NameOf(id, kind);
            var names = _app.GetManifestResourceNames();
            foreach (var candidate in new[] { Device.LargeScreen ? "Resources/" + folder + "-large/" + name + ".xml" : null, "Resources/" + folder + "/" + name + ".xml" })
                if (candidate != null && names.Contains(candidate)) return Load(candidate).Root;
            throw new Android.Content.Res.Resources.NotFoundException("File res/" + folder + "/" + name + ".xml not found");
        }

        internal static XElement Value(string kind, string name) =>
            _values.TryGetValue(kind + "/" + name, out var e) ? e : throw new Android.Content.Res.Resources.NotFoundException("@" + kind + "/" + name);

        /// <summary>Resolves "@string/x", "@color/x", "@android:string/x" or a literal.</summary>
        public static string Text(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith("@") || value.StartsWith("@+id") || value.StartsWith("@id")) return value;
            var parts = value.Substring(1).Split('/');
            if (parts[0].Contains(":")) return parts[1];
            var e = Value(parts[0], parts[1]);
            return Text(Unescape(e.Value));
        }

        internal static string Unescape(string text) => text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

        internal static int Color(string value)
        {
            var text = Text(value).Trim();
            if (!text.StartsWith("#")) return 0;
            var hex = text.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            return unchecked((int)Convert.ToUInt32(hex, 16));
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Orientation is always Portrait in this stub, unlike Android, where it follows the
        /// device's current rotation.
        /// </summary>
        public Orientation Orientation => Orientation.Portrait;
    }

    public class ColorStateList : Java.Lang.Object
    {
        /// <summary>
        /// This stub holds a single color with no state entries, so every state gives DefaultColor;
        /// Android's ColorStateList maps view state sets to colors, with DefaultColor as the
        /// fallback.
        /// </summary>
        internal ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public System.IO.Stream Open(string fileName) =>
            StandIn.Resources.Open("Assets/" + fileName) ?? throw new Java.IO.FileNotFoundException(fileName);
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => StandIn.Resources.Text("@string/" + StandIn.Resources.NameOf(id, "String"));
        public int GetColor(int id) => StandIn.Resources.Color("@color/" + StandIn.Resources.NameOf(id, "Color"));
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.FileNotFoundException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
