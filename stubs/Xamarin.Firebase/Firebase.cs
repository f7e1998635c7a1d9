// Stand-in for Firebase (Firebase.Iid, Firebase.Messaging, Firebase.Analytics) and the Crashlytics
// binding (not to be had here): the instance id gives the device's push token, analytics events
// are dropped and logged crashes are kept by the Android stand-in's system.
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Firebase.Iid
{
    public class InstanceIdResult : Java.Lang.Object
    {
        public string Token => AndroidSystem.PushToken;
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public Android.Gms.Tasks.Task GetInstanceId() =>
            new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.FromResult<Java.Lang.Object>(new InstanceIdResult()));
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride)
        {
        }

        public void LogEvent(string name, Bundle parameters)
        {
        }
    }
}

namespace Crashlytics
{
    public static class Crashlytics
    {
        public static void LogException(Java.Lang.Throwable throwable)
        {
            lock (AndroidSystem.Crashes) AndroidSystem.Crashes.Add(throwable);
        }
    }
}
