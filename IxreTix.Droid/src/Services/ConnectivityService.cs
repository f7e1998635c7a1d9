/*
 * Answers two device checks for shared code through IConnectivityService: whether both location
 * permissions are granted to the running activity, and whether the system reports a connected
 * active network.
 */
using Android.App;
using Android.Locations;
using Android.Net;
using Android.Runtime;
using Android.Support.V4.Content;
using Common;

namespace IxreTix.Droid.Services
{
    public class ConnectivityService : IConnectivityService
    {
        public bool HasGpsAccess
        {
            get
            {
                // True only when both fine and coarse location are granted; needs
                // MainActivity.Current to be set.
                return ContextCompat.CheckSelfPermission(MainActivity.Current, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted
                       && ContextCompat.CheckSelfPermission(MainActivity.Current, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted;
            }
        }

        public bool HasInternetConnection
        {
            get
            {
                // Uses the application context, so unlike HasGpsAccess this check does not depend
                // on an activity being set.
                var context = Application.Context;
                // The manager is disposed after each read, so every property access fetches a new
                // one from the context.
                using (var connectivityManager = (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService))
                {
                    // A null active network counts as offline.
                    return connectivityManager.ActiveNetworkInfo?.IsConnected ?? false;
                }
            }
        }
    }
}
