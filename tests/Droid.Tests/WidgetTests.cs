// A home-screen widget before and after premium is bought and the widget is switched on in the app.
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
    [Collection("Device")]
    public class WidgetTests
    {
        readonly DeviceFixture device;

        public WidgetTests(DeviceFixture device) => this.device = device;

        [Fact]
        public void WidgetShowsTheStationOnceBoughtAndSwitchedOn()
        {
            var id = AndroidSystem.PlaceWidget(typeof(LargeWidget));
            Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.WidgetsText().Contains(Strings.ActivateWidget)));

            InAppBillingImplementation.RecordPurchase("pl.obtaren.dailyairquality.premium");
            AndroidSystem.Run(() => Screen.Find<Switch>().Last().IsToggled = true);
            DeviceFixture.WaitForScreen(Strings.RestoreSubscription);
            DeviceFixture.Tap(Strings.RestoreSubscription);
            DeviceFixture.WaitForScreen(Strings.YouCanActivatePurchases);
            Screen.Press(Strings.Ok);

            var station = device.Resolve<ISettingsService>().GetSetting<StationAllData>("StationData");
            Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.WidgetsText().Contains(station.StationName)), AndroidSystem.WidgetsText());
            Assert.Contains(station.CurrentAirQuality(), AndroidSystem.WidgetsText());
            Assert.DoesNotContain(Strings.ActivateWidget, AndroidSystem.WidgetsText());

            // The scheduled refresh fetches the station again and schedules the next one.
            var shown = AndroidSystem.Run(() => AndroidSystem.Widgets[id].Views);
            Assert.Equal(1, AndroidSystem.FireAlarms());
            Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.Widgets[id].Views != shown));
            Assert.Contains(station.StationName, AndroidSystem.WidgetsText());
            Assert.DoesNotContain(Strings.CouldNotLoadData, AndroidSystem.WidgetsText());
            Assert.Single(AndroidSystem.Alarms);

            // Made too short for it, the widget drops the station's row and keeps the readings.
            AndroidSystem.ResizeWidget(id, 60, 80);
            Assert.True(AndroidSystem.WaitFor(() => !AndroidSystem.WidgetsText().Contains(station.StationName)), AndroidSystem.WidgetsText());
            Assert.Contains("PM10", AndroidSystem.WidgetsText());
        }
    }
}
