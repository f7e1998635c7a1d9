/*
 * Receives each new Firebase Cloud Messaging registration token, logs it, and publishes it through
 * MessagingCenter under NotificationsKey.RegisteredForNotifications, with the service as sender.
 */
using Android.App;
using Firebase.Messaging;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.Droid.Services
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            Logger.Info($"New token: {token}");
            MessagingCenter.Send<object, string>(this, NotificationsKey.RegisteredForNotifications, token);
        }
    }
}
