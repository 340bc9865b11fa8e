// Stand-in of the Java interop types of Mono.Android: plain .NET objects, no JVM.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { }
        public RegisterAttribute(string name, string signature, string connector) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// A plain .NET cast, so it throws InvalidCastException whenever the object's .NET type
        /// does not derive from T, while Mono.Android converts through the JVM by the Java type.
        /// </summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Always IntPtr.Zero in this stub, where Mono.Android gives a live object a non-zero JNI
        /// handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public Class Class => new Class(GetType());

        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
    }

    public class Class : Object
    {
        readonly Type _type;
        internal Class(Type type) { _type = type; }
        public Reflect.Field GetDeclaredField(string name) =>
            new Reflect.Field(_type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                ?? throw new NoSuchFieldException(name));
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        int Length();
        string ToString();
    }

    public class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value ?? string.Empty; }
        public int Length() => _value.Length;
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public class Integer : Object
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        public override string ToString() => _value.ToString();
        public override bool Equals(object obj) => obj is Integer i && i._value == _value;
        public override int GetHashCode() => _value;
    }

}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        readonly System.Reflection.FieldInfo _field;
        internal Field(System.Reflection.FieldInfo field) { _field = field; }
        public bool Accessible { get; set; }
        /// <summary>
        /// Accessible is ignored here, so private fields are set either way, while Java's Field.set
        /// throws IllegalAccessException on an inaccessible field.
        /// </summary>
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => _field.SetValue(obj, value);
    }
}

namespace Java.Util
{
    public class Hashtable : Java.Lang.Object
    {
        readonly Dictionary<Java.Lang.Object, Java.Lang.Object> _map = new Dictionary<Java.Lang.Object, Java.Lang.Object>();
        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            _map.TryGetValue(key, out var old);
            _map[key] = value;
            return old;
        }
        public Java.Lang.Object Get(Java.Lang.Object key) => _map.TryGetValue(key, out var v) ? v : null;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public File(File dir, string name) { AbsolutePath = System.IO.Path.Combine(dir.AbsolutePath, name); }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        public override string ToString() => AbsolutePath;
    }
}
