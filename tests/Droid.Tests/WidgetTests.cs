// Home-screen widgets before and after premium is bought and the widget is switched on in the app.
using System;
using System.Linq;
using Android.Host;
using Common.Models;
using IxreTix.Droid.Widget;
using IxreTix.Models;
using IxreTix.Resources;
using ObtaRen.Utils;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Droid.Tests
{
    /// <summary>
    /// Each test places a widget and checks that it first asks to be activated. It then records a
    /// store purchase, flips the app's last switch on and restores the subscription through the
    /// prompts that follow. Finally it waits for the widget to draw data from the saved
    /// "StationData" setting. The finally blocks turn the switch off and end the purchase, so the
    /// next test in the "Device" collection starts unpaid. That collection shares the DeviceFixture
    /// with PremiumTests, and xUnit does not run its tests in parallel.
    /// </summary>
    [Collection("Device")]
    public class WidgetTests
    {
        readonly DeviceFixture device;

        public WidgetTests(DeviceFixture device) => this.device = device;

        // The test's own purchase, restored when the widget is switched on in the app.
        static void BuyAndSwitchTheWidgetOn()
        {
            // Recorded before the switch is flipped, so the restore below finds a purchase in the
            // store.
            InAppBillingImplementation.RecordPurchase(PremiumTests.ProductId);
            // The switch is set directly on the UI thread rather than tapped. The last switch on
            // the main page is the widget's.
            AndroidSystem.Run(() => Screen.Find<Switch>().Last().IsToggled = true);
            // The app keeps no purchase yet, so switching on offers a restore instead of turning
            // the widget on.
            DeviceFixture.WaitForScreen(Strings.RestoreSubscription);
            DeviceFixture.Tap(Strings.RestoreSubscription);
            DeviceFixture.WaitForScreen(Strings.YouCanActivatePurchases);
            Screen.Press(Strings.Ok);
        }

        // What the widget drew, without the other widgets placed on the home screen.
        static string Drawn(int id) => AndroidSystem.WidgetsText().Split($"#{id}]")[1].Split("[widget ")[0];

        static void SwitchOffAndEndPurchase()
        {
            // Switched off before the purchase ends, while premium still lets the switch change.
            AndroidSystem.Run(() => Screen.Find<Switch>().Last().IsToggled = false);
            PremiumTests.EndPurchase();
        }

        [Fact]
        public void WidgetShowsTheStationOnceBoughtAndSwitchedOn()
        {
            // The returned id names this widget in the drawn text that Drawn splits.
            var id = AndroidSystem.PlaceWidget(typeof(LargeWidget));
            Assert.True(AndroidSystem.WaitFor(() => Drawn(id).Contains(Strings.ActivateWidget)));

            try
            {
                BuyAndSwitchTheWidgetOn();
                var station = device.Resolve<ISettingsService>().GetSetting<StationAllData>("StationData");
                Assert.True(AndroidSystem.WaitFor(() => Drawn(id).Contains(station.StationName)), Drawn(id));
                Assert.Contains(station.CurrentAirQuality(), Drawn(id));
                Assert.DoesNotContain(Strings.ActivateWidget, Drawn(id));

                // The scheduled refresh fetches the station again and schedules the next one.
                int Scheduled() => AndroidSystem.Run(() => AndroidSystem.Alarms.Count(a => a.Operation.Intent.Target == typeof(LargeWidget)));
                // The current Views object is kept so that a new one, compared by reference, shows
                // the widget was redrawn.
                var shown = AndroidSystem.Run(() => AndroidSystem.Widgets[id].Views);
                Assert.Equal(1, Scheduled());
                AndroidSystem.FireAlarms();
                Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.Widgets[id].Views != shown));
                Assert.Contains(station.StationName, Drawn(id));
                Assert.DoesNotContain(Strings.CouldNotLoadData, Drawn(id));
                // Still one alarm after firing, so the refresh replaced its alarm rather than
                // adding one.
                Assert.Equal(1, Scheduled());

                // Made too short for it, the widget drops the station's row and keeps the readings.
                AndroidSystem.ResizeWidget(id, 60, 80);
                // At a size of 60 by 80 the station name goes, and the readings stay, checked
                // through "PM10".
                Assert.True(AndroidSystem.WaitFor(() => !Drawn(id).Contains(station.StationName)), Drawn(id));
                Assert.Contains("PM10", Drawn(id));
            }
            finally
            {
                SwitchOffAndEndPurchase();
            }
        }

        [Theory]
        [InlineData(typeof(SmallWidget))]
        [InlineData(typeof(DarkLargeWidget))]
        [InlineData(typeof(OldLargeWidget))]
        public void OtherWidgetsDrawTheStationOnceBought(Type widget)
        {
            var id = AndroidSystem.PlaceWidget(widget);
            Assert.True(AndroidSystem.WaitFor(() => Drawn(id).Contains(Strings.ActivateWidget)), Drawn(id));

            try
            {
                BuyAndSwitchTheWidgetOn();
                var level = device.Resolve<ISettingsService>().GetSetting<StationAllData>("StationData").CurrentAirQuality();
                // The level is compared ignoring case, so a layout that draws it in another case
                // still passes.
                Assert.True(AndroidSystem.WaitFor(() => Drawn(id).Contains(level, StringComparison.OrdinalIgnoreCase) && !Drawn(id).Contains(Strings.ActivateWidget)), Drawn(id));
            }
            finally
            {
                SwitchOffAndEndPurchase();
            }
        }
    }
}
