// Premium through the app: an unpaid subscription fails and leaves notifications off; once bought,
// notifications register the device on the server, and saved notification settings and a new push token register it again.
using System.Linq;
using Android.Host;
using Common;
using Common.Models;
using IxreTix;
using IxreTix.Droid.Services;
using IxreTix.Resources;
using ObtaRen.Utils;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Droid.Tests
{
    [Collection("Device")]
    public class PremiumTests
    {
        internal const string ProductId = "pl.obtaren.dailyairquality.premium";
        readonly DeviceFixture device;
        readonly ISettingsService settings;

        public PremiumTests(DeviceFixture device)
        {
            this.device = device;
            settings = device.Resolve<ISettingsService>();
        }

        static bool NotificationsOn() => Screen.Find<Switch>().First().IsToggled;

        [Fact]
        public void UnpaidSubscriptionFailsAndNotificationsStayOff()
        {
            // A lapsed subscription, whatever an earlier test bought: no purchase in the store, none kept by the app.
            InAppBillingImplementation.CancelPurchase(ProductId);
            App.KeyChain.DeleteKey(nameof(InAppProductId.PremiumPackage));
            var crashes = AndroidSystem.Run(() => AndroidSystem.Crashes.Count);

            Screen.Flip(Strings.SmogNotifications);
            PagesTests.WaitForPage("SubscriptionPage", Strings.SubscribeNow);
            DeviceFixture.Tap(Strings.SubscribeNow);
            DeviceFixture.WaitForScreen(string.Format(Strings.PurchaseFailedFormat, PurchaseError.PaymentNotAllowed));
            Screen.Press(Strings.Ok);
            // The store's refusal goes to the crash log.
            Assert.Contains(AndroidSystem.Run(() => AndroidSystem.Crashes.Skip(crashes).ToList()), e => e.Message == nameof(PurchaseError.PaymentNotAllowed));

            AndroidSystem.Back();
            Assert.True(AndroidSystem.WaitFor(() => PagesTests.Page().StartsWith("[page MainPage]") && !NotificationsOn()), Screen.Text());
            Assert.False(settings.GetSetting("EnabledNotifications", false));
        }

        // The switch keeps the new state only when the server took the (un)registration. A user's flip
        // comes after the app has had the answer to its last request.
        void SwitchNotifications(bool on)
        {
            DeviceFixture.Flip(Strings.SmogNotifications);
            Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.Hud == null && settings.GetSetting("EnabledNotifications", !on) == on), Screen.Text());
            Assert.Equal(on, AndroidSystem.Run(NotificationsOn));
            Assert.DoesNotContain(Strings.CouldNotChangeSettings, Screen.Text());
        }

        void SaveAlertType(string alertType)
        {
            DeviceFixture.Tap("[image settings.png]");
            PagesTests.WaitForPage("NotificationSettingsPage", alertType);
            DeviceFixture.Tap(alertType);
            DeviceFixture.Tap(Strings.Save);
            // The page closes only once the server has taken the registration with the new settings.
            PagesTests.WaitForPage("MainPage");
        }

        // The test's own purchase, restored on the info page.
        static void RestoreOnTheInfoPage()
        {
            InAppBillingImplementation.RecordPurchase(ProductId);
            DeviceFixture.Tap(Strings.ApplicationInformation);
            PagesTests.WaitForPage("InfoPage", Strings.RestorePurchases);
            DeviceFixture.Tap(Strings.RestorePurchases);
            DeviceFixture.WaitForScreen(Strings.YouCanActivatePurchases);
            Screen.Press(Strings.Ok);
            Assert.Contains(Strings.BoughtDesc, PagesTests.Page());
            AndroidSystem.Back();
            PagesTests.WaitForPage("MainPage");
        }

        internal static void EndPurchase()
        {
            InAppBillingImplementation.CancelPurchase(ProductId);
            App.KeyChain.DeleteKey(nameof(InAppProductId.PremiumPackage));
        }

        [Fact]
        public void BoughtNotificationsRegisterTheDeviceAndSavedSettingsRegisterItAgain()
        {
            try
            {
                RestoreOnTheInfoPage();
                SwitchNotifications(true);
                SaveAlertType(Strings.AfterReachingThreshold);
                Assert.Equal(AlertType.AdHoc, settings.GetSetting<NotificationSettings>("NotificationSettings").AlertType);
                SaveAlertType(Strings.DailyAtSpecificTime);
                Assert.Equal(AlertType.ThreeTimesADay, settings.GetSetting<NotificationSettings>("NotificationSettings").AlertType);
                // A new push token, after the info page was opened, is registered under that token.
                AndroidSystem.Run(() => new MyFirebaseMessagingService().OnNewToken("push-token-0002"));
                Assert.True(AndroidSystem.WaitFor(() => ServerApp.Devices.ContainsKey("push-token-0002")));
                // The server unregisters only a device it holds.
                SwitchNotifications(false);
            }
            finally
            {
                EndPurchase();
                AndroidSystem.Run(() => new MyFirebaseMessagingService().OnNewToken(AndroidSystem.PushToken));
            }
        }

        [Fact]
        public void TimeAndThresholdPickedOnTheSettingsPageReachTheServer()
        {
            var saved = device.Resolve<INotificationUtils>().GetNotificationSettings();
            try
            {
                RestoreOnTheInfoPage();
                SwitchNotifications(true);
                DeviceFixture.Tap("[image settings.png]");
                PagesTests.WaitForPage("NotificationSettingsPage", Strings.FirstAlert);
                DeviceFixture.Tap(Strings.DailyAtSpecificTime);
                DeviceFixture.Tap(Strings.FirstAlert);
                AndroidSystem.Run(() => ((Android.App.TimePickerDialog)AndroidSystem.Dialogs.Last()).Hour = 9);
                Screen.Press("OK");
                DeviceFixture.Tap(Strings.Threshold);
                AndroidSystem.Run(() => ((Android.Widget.NumberPicker)AndroidSystem.Dialogs.Last().View).Value = 3);
                Screen.Press("OK");
                DeviceFixture.Tap(Strings.Save);
                PagesTests.WaitForPage("MainPage");

                var entry = ServerApp.Devices[settings.GetSetting<string>("DeviceToken")];
                Assert.Equal((9, 4), (entry.FirstAlert.Hour, entry.AirQualityTreshold));
                SwitchNotifications(false);
            }
            finally
            {
                EndPurchase();
                settings.SetSetting("NotificationSettings", saved);
            }
        }
    }
}
