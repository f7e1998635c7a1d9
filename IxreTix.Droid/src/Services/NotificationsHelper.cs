/*
 * Registers the app with Firebase for push notifications and creates the Android notification
 * channel. RegisterForPushNotifications requests the Firebase instance id and passes this object
 * as its success listener. OnSuccess then reads the token through Java reflection and publishes
 * any non-empty token through MessagingCenter, under the same key the messaging service uses.
 * CreateNotificationChannel works on its own and does something only on API level 26 and above.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Android.OS;
using Firebase.Iid;
using IxreTix.Resources;
using Common;
using ObtaRen.Utils;

namespace IxreTix.Droid.Services
{
    public class NotificationsHelper : Java.Lang.Object, IOnSuccessListener
    {
        /// <summary>
        /// The channel is created under this id; a notification has to name the same id to be
        /// posted to this channel.
        /// </summary>
        private const string ChannelId = "daily_air_quality_channel";
        private readonly Context context;

        public NotificationsHelper(Context context)
        {
            this.context = context;
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                // The getToken method is looked up by name at run time. A missing method, a null
                // result or a failing invoke all end in the catch block, which logs and publishes
                // nothing.
                var method = result.Class.GetMethod("getToken");
                var token = method.Invoke(result).ToString();

                Logger.Info("Push notifications token: " + token);
                if (!string.IsNullOrEmpty(token))
                    Xamarin.Forms.MessagingCenter.Send<object, string>(context, NotificationsKey.RegisteredForNotifications, token);
            }
            catch
            {
                Logger.Error("Could not get token");
            }
        }

        public async void RegisterForPushNotifications()
        {
            try
            {
                // The token arrives through the OnSuccess callback, not through the awaited
                // result; a failure in the request itself is logged below.
                await FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(this);
            }
            catch (Exception e)
            {
                Logger.Error($"Could not register for push notifications: {e}");
            }
        }

        public void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26 (Android 8.0), so older versions skip
            // this step.
            if ((int)Build.VERSION.SdkInt < 26)
                return;

            var channel = new NotificationChannel(ChannelId, Strings.AndroidNotificationsChannelTitle,
                NotificationImportance.Default)
            {
                Description = Strings.AndroidNotificationsChannelDesc
            };

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
