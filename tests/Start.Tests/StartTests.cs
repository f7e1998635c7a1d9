// The start as Android does it (MainApplication, then the launcher MainActivity) against the replacement server.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Common;
using IxreTix.Droid;
using IxreTix.Models;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Start.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FirstScreenShowsNearestStationAndItsLevel()
        {
            var home = Directory.CreateTempSubdirectory("ixretix-start").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            await using var server = Server.ServerApp.Start(0);
            Environment.SetEnvironmentVariable("IXRETIX_SERVER", server.Urls.First());
            Environment.SetEnvironmentVariable("IXRETIX_GPS", "50.06,19.94");

            AndroidSystem.StartApplication(typeof(MainApplication));
            AndroidSystem.Launch(typeof(MainActivity));

            var service = new OpenAirQualityService();
            var nearest = (await service.GetStations()).OrderBy(x => Math.Pow(x.Latitude - 50.06, 2) + Math.Pow(x.Longitude - 19.94, 2)).First();
            var level = (await service.GetAllData(nearest)).CurrentAirQuality();
            Assert.True(AndroidSystem.WaitFor(() => new[] { nearest.Name, level }.All(Screen.Text().Split(Environment.NewLine).Select(x => x.Trim()).Contains)), Screen.Text());
        }
    }
}
