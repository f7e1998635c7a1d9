// Stand-in for Mono.Android's Java.* bindings (not to be had here): Java objects as plain .NET
// objects; Java reflection done with .NET reflection on the .NET type.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static long lastHandle;
        readonly object value;

        public Object()
        {
            Handle = (IntPtr)Interlocked.Increment(ref lastHandle);
        }

        /// <summary>
        /// Both arguments are ignored and a new counter value becomes the Handle, unlike
        /// Mono.Android, which wraps the JNI reference it is given.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        Object(object value) : this()
        {
            this.value = value;
        }

        public IntPtr Handle { get; private set; }

        public Class Class => Class.FromType(GetType());

        internal object Unwrapped => value ?? this;

        internal static Object From(object value) => value == null ? null : value as Object ?? new Object(value);

        public static explicit operator float(Object o) => Convert.ToSingle(o.Unwrapped);

        public override string ToString() => value?.ToString() ?? base.ToString();

        public void Dispose()
        {
            Dispose(true);
            Handle = IntPtr.Zero;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : Exception
    {
        public Throwable(string message, Exception inner = null) : base(message, inner)
        {
        }

        public static Throwable FromException(Exception e) => e as Throwable ?? new Throwable(e?.Message, e);
    }

    public sealed class Class : Object
    {
        const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Field GetDeclaredField(string name) =>
            new Reflect.Field(Type.GetField(name, Declared) ?? throw new Throwable("NoSuchFieldException: " + name));

        public Reflect.Field[] GetDeclaredFields() => Type.GetFields(Declared).Select(f => new Reflect.Field(f)).ToArray();

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => Find(name, Declared, parameterTypes);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) =>
            Find(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, parameterTypes);

        // A Java getter such as getToken is bound in .NET as the property Token.
        Reflect.Method Find(string name, BindingFlags flags, Class[] parameterTypes)
        {
            var types = parameterTypes.Select(c => c.Type).ToArray();
            var method = Type.GetMethod(name, flags, null, types, null);
            if (method == null && name.StartsWith("get") && name.Length > 3 && types.Length == 0)
                method = Type.GetProperty(name.Substring(3), flags)?.GetMethod;
            return new Reflect.Method(method ?? throw new Throwable("NoSuchMethodException: " + name));
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Object
    {
        readonly FieldInfo info;

        internal Field(FieldInfo field)
        {
            info = field;
        }

        public string Name => info.Name;
        /// <summary>
        /// Only a flag in this stub: private fields are read and written whether or not it is set,
        /// unlike Java, which throws IllegalAccessException for an inaccessible member.
        /// </summary>
        public bool Accessible { get; set; }

        public Object Get(Object obj) => From(info.GetValue(obj?.Unwrapped));

        public void Set(Object obj, Object value) =>
            info.SetValue(obj?.Unwrapped, info.FieldType.IsInstanceOfType(value) ? value : value?.Unwrapped);
    }

    public class Method : Object
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method)
        {
            this.method = method;
        }

        public bool Accessible { get; set; }

        public Object Invoke(Object obj, params Object[] args)
        {
            var parameters = method.GetParameters();
            var values = args.Select((a, i) => parameters[i].ParameterType.IsInstanceOfType(a) ? a : a?.Unwrapped).ToArray();
            return From(method.Invoke(obj?.Unwrapped, values));
        }
    }
}

namespace Java.Util
{
    public class Calendar : Java.Lang.Object
    {
        DateTime time = DateTime.Now;

        public static Calendar Instance => new Calendar();

        public long TimeInMillis => new DateTimeOffset(time).ToUnixTimeMilliseconds();

        // Months are zero-based, as in Java.
        public void Set(int year, int month, int date) =>
            time = new DateTime(year, month + 1, date, time.Hour, time.Minute, time.Second, DateTimeKind.Local);

        /// <summary>
        /// Unlike Java's lenient Calendar, which rolls an out-of-range month or day over into the
        /// next unit, both Set overloads throw ArgumentOutOfRangeException here, and they drop the
        /// milliseconds that Java keeps.
        /// </summary>
        public void Set(int year, int month, int date, int hourOfDay, int minute, int second) =>
            time = new DateTime(year, month + 1, date, hourOfDay, minute, second, DateTimeKind.Local);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }
    }
}

namespace Java.Interop
{
    // Only named in a using.
    public sealed class ExportAttribute : Attribute
    {
    }
}
