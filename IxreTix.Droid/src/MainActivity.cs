/*
 * Starts the Forms app on Android and connects it to the native window. OnCreate initialises Forms
 * and loads App with the Android initializer. It then subscribes this activity to the white and
 * black status-bar messages and starts the keyboard service's global listener from App's
 * container. Last, it creates the notification channel and registers for push only when Play
 * Services are available. OnResume and OnDestroy announce OnActivated and OnDestroyed through
 * MessagingCenter, and OnDestroy drops both subscriptions before the base call. A back press
 * reaches the base handler only when BackNavigationUtils allows it.
 */
using Android.App;
using Android.OS;
using Common;
using IxreTix.Droid.Services;
using IxreTix.Utils;
using Plugin.CurrentActivity;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid
{
    /// <summary>
    /// Launcher activity hosting the Forms app; Current is the activity MainApplication tracks.
    /// </summary>
    [Activity(Label = "@string/AppName", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static Activity Current => CrossCurrentActivity.Current.Activity;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            // Forms.Init must come first, and App must be loaded before the container resolve
            // below, since that reads App's IocContainer.
            LoadApplication(new App(new AndroidInitializer()));

            MessagingCenter.Subscribe<object>(this, NotificationsKey.WhiteStatusBar, x => Window.SetStatusBarColor(Android.Graphics.Color.White));
            MessagingCenter.Subscribe<object>(this, NotificationsKey.BlackStatusBar, x => Window.SetStatusBarColor(Android.Graphics.Color.Black));
            ((App)Xamarin.Forms.Application.Current).IocContainer.Resolve<IKeyboardService>().AddGlobalListener();

            var notificationsHelper = new NotificationsHelper(this);
            notificationsHelper.CreateNotificationChannel();
            if (PlayServicesHelper.CheckPlayServicesAvailability(this))
                notificationsHelper.RegisterForPushNotifications();
        }

        protected override void OnResume()
        {
            base.OnResume();
            MessagingCenter.Send<object>(this, NotificationsKey.OnActivated);
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Send<object>(this, NotificationsKey.OnDestroyed);
            MessagingCenter.Unsubscribe<object>(this, NotificationsKey.WhiteStatusBar);
            MessagingCenter.Unsubscribe<object>(this, NotificationsKey.BlackStatusBar);
            base.OnDestroy();
        }

        public override async void OnBackPressed()
        {
            if (await BackNavigationUtils.CanNavigateBackAsync())
                base.OnBackPressed();
        }
    }
}
