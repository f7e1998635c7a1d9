// Stand-in for Google Play Services common, tasks and the Xamarin task extensions
// (Android.Gms.Common, Android.Gms.Tasks, Android.Gms.Extensions; not to be had here): Play
// services are present, and a Gms task is a .NET task whose success listeners run on the main
// thread.
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Host;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "SERVICE_MISSING";
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public class Task : Java.Lang.Object
    {
        public Task(System.Threading.Tasks.Task<Java.Lang.Object> task)
        {
            Inner = task;
        }

        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner { get; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            Inner.ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully)
                    AndroidSystem.Post(() => listener.OnSuccess(t.Result));
            });
            return this;
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Tasks.Task task) => task.Inner.GetAwaiter();
    }
}
