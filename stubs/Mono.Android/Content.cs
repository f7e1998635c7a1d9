// Stand-in for Mono.Android's Android.Content, Android.OS, Android.Runtime, Android.Net,
// Android.Util, Android.Text and Android.Manifest (not to be had here): contexts, intents,
// receivers, bundles, the main looper and the device's display and network, as the app calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Resources Resources => Resources.System;

        public virtual string PackageName => AndroidSystem.PackageName;

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new Net.ConnectivityManager(),
            InputMethodService => new Views.InputMethods.InputMethodManager(),
            NotificationService => new App.NotificationManager(),
            _ => null
        };

        public virtual void SendBroadcast(Intent intent) => AndroidSystem.SendBroadcast(intent);

        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        /// <summary>
        /// The given context is dropped, so nothing is delegated to it, unlike Android, where calls
        /// go to this base context.
        /// </summary>
        public ContextWrapper(Context context)
        {
        }

        public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Target = type;
        }

        public Intent(Context packageContext, Java.Lang.Class type) : this(packageContext, type.Type)
        {
        }

        public string Action { get; private set; }
        public string Type { get; private set; }
        public Net.Uri Data { get; }
        public System.Type Target { get; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Data is left as it was, unlike Android, whose SetType clears any data set before.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, int[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public int[] GetIntArrayExtra(string name) => Extras.Get(name) as int[];
        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) as int? ?? defaultValue;
        public Bundle GetBundleExtra(string name) => Extras.Get(name) as Bundle;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        Intent Put(string name, object value)
        {
            Extras.Put(name, value);
            return this;
        }

        public override string ToString() =>
            $"Intent {Action ?? Target?.Name} {Data} {string.Join(", ", Extras.Keys.Select(k => $"{k}={Show(Extras.Get(k))}"))}";

        static string Show(object value) => value is Array a ? "[" + string.Join(", ", a.Cast<object>()) + "]" : value?.ToString();
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The package name is not kept, unlike Android, where a ComponentName holds both package
        /// and class name.
        /// </summary>
        public ComponentName(Context context, string className)
        {
            ClassName = className;
        }

        public ComponentName(Context context, Java.Lang.Class cls) : this(context, cls.Name)
        {
        }

        public string ClassName { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    // The device's display: a 1080 x 1920 phone screen at density 2.625.
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public IEnumerable<string> Keys => values.Keys;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        internal void Put(string key, object value) => values[key] = value;

        public int GetInt(string key) => Get(key) as int? ?? 0;

        public void PutInt(string key, int value) => Put(key, value);

        public void PutString(string key, string value) => Put(key, value);

        public override string ToString() => "{" + string.Join(", ", values.Select(v => $"{v.Key}={v.Value}")) + "}";
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 29 in this stub, unlike Android, where it is the device's
            /// real level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored and Post always returns true, unlike Android, which runs the
        /// action on that looper's thread and returns false once the looper is quitting.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            AndroidSystem.Post(action);
            return true;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public bool Handled { get; set; }
        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(RaiseThrowableEventArgs args) => UnhandledExceptionRaiser?.Invoke(null, args);
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always true in this stub; Android reports the network's actual state.
        /// </summary>
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => AndroidSystem.NetworkConnected ? new NetworkInfo() : null;
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Locations
{
    // Only named in a using.
    public class Location : Java.Lang.Object
    {
    }
}
