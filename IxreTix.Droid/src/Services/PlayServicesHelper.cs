/*
 * Decides whether push-notification setup may go ahead. It returns false when the settings service
 * cannot be resolved or the notifications setting is off (default false). When Google Play
 * Services is unavailable it also returns false, after showing a warning that depends on whether
 * the user can resolve the error. Otherwise it returns true.
 */
using Android.Content;
using Android.Gms.Common;
using Common;
using Prism.Ioc;
using IxreTix.Resources;
using ObtaRen.Utils;

namespace IxreTix.Droid.Services
{
    public static class PlayServicesHelper
    {
        public static bool CheckPlayServicesAvailability(Context context)
        {
            var app = (App)Xamarin.Forms.Application.Current;
            // Resolved from the Prism container of the running App; a null app or container leaves
            // settings null, which is treated as notifications disabled.
            var settings = (ISettingsService)app?.Container?.Resolve(typeof(ISettingsService));
            if (settings == null || !settings.GetSetting(SettingsKey.EnabledNotificationsKey, false))
            {
                Logger.Info("Notifications disabled - skipping checking Google Play Services");
                return false;
            }

            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (resultCode != ConnectionResult.Success)
            {
                // For errors the user can resolve, the text from Play Services is put into the
                // warning; any other failure gets a general message saying Play Services are
                // required.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    var message = GoogleApiAvailability.Instance.GetErrorString(resultCode);
                    Logger.Info(message);
                    Alerts.ShowWarning(string.Format(Strings.ErrorWithGooglePlayServicesFormat, message));
                }
                else
                {
                    Logger.Info("This device is not supported");
                    Alerts.ShowWarning(Strings.GooglePlayServicesAreRequired);
                }
                return false;
            }

            Logger.Info("Google Play Services is available.");
            return true;
        }
    }
}
