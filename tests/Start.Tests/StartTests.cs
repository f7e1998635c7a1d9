// The start as Android does it (MainApplication, then the launcher MainActivity) against the replacement server,
// and the prompts the start shows: update, what's new, rate.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Common;
using IxreTix.Droid;
using IxreTix.Models;
using IxreTix.Resources;
using Microsoft.AspNetCore.Builder;
using ObtaRen.Utils;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Start.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Started once for every test on port 0, meaning any free port. Its address is read back
        /// from Urls.
        /// </summary>
        static readonly WebApplication server = Server.ServerApp.Start(0);

        // Android starts the app as installed with these settings; each start has a home of its own.
        static void Start(params (string Key, string Value)[] settings)
        {
            // A fresh home on each start keeps settings written by one test from reaching another.
            var home = Directory.CreateTempSubdirectory("ixretix-start").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("IXRETIX_SERVER", server.Urls.First());
            // The app reads its position from here. FirstScreenShowsNearestStationAndItsLevel
            // ranks stations by distance from the same point.
            Environment.SetEnvironmentVariable("IXRETIX_GPS", "50.06,19.94");
            // Settings are written into the new home before the app starts, so the app reads them
            // as already installed.
            var saved = new SettingsService(new FileSystem());
            foreach (var (key, value) in settings)
                saved.SetSetting(key, value);

            // The application starts before its launcher activity, in the order Android uses.
            AndroidSystem.StartApplication(typeof(MainApplication));
            AndroidSystem.Launch(typeof(MainActivity));
        }

        static void Press(string alert, string button)
        {
            Assert.True(AndroidSystem.WaitFor(() => Screen.Text().Contains($"[alert {alert}]")), Screen.Text());
            Screen.Press(button);
        }

        /// <summary>
        /// Null when no intent was started or the last one carried no data.
        /// </summary>
        static string LastStarted() => AndroidSystem.Run(() => AndroidSystem.StartedIntents.LastOrDefault()?.Data?.ToString());

        /// <summary>
        /// Uses the invariant culture, so the saved date has the same form whatever the test
        /// machine's locale.
        /// </summary>
        static string DaysAgo(int days) => DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        [Fact]
        public async Task FirstScreenShowsNearestStationAndItsLevel()
        {
            Start();

            var service = new OpenAirQualityService();
            // Stations are ranked by squared difference in degrees, which is enough to pick the
            // nearest.
            var nearest = (await service.GetStations()).OrderBy(x => Math.Pow(x.Latitude - 50.06, 2) + Math.Pow(x.Longitude - 19.94, 2)).First();
            var level = (await service.GetAllData(nearest)).CurrentAirQuality();
            // Both the name and the level must each match a whole trimmed line of the screen.
            Assert.True(AndroidSystem.WaitFor(() => new[] { nearest.Name, level }.All(Screen.Text().Split(Environment.NewLine).Select(x => x.Trim()).Contains)), Screen.Text());
            // The start is over once its update prompt is answered.
            Press(Strings.Update, Strings.SkipUpdateButton);
        }

        [Fact]
        public void UpdatePromptOpensTheStorePage()
        {
            Start();

            Press(Strings.Update, Strings.UpdateButton);
            Assert.True(AndroidSystem.WaitFor(() => LastStarted() == "market://details?id=pl.obtaren.ixretix"), LastStarted());
        }

        [Fact]
        public void RatePromptTenDaysAfterTheLastReminderOpensTheReviewPage()
        {
            // Ten days since the last reminder, with the 4.0 what's new page marked as seen. After
            // the update prompt, the rate prompt comes next.
            Start(("LastReminder", DaysAgo(10)), ("NewVersionAlert_v4.0", "yes"));

            Press(Strings.Update, Strings.SkipUpdateButton);
            Press(Strings.Support, Strings.Rate);
            Assert.True(AndroidSystem.WaitFor(() => LastStarted() == "market://details?id=pl.obtaren.ixretix&showAllReviews=true"), LastStarted());
        }

        [Fact]
        public void UserUpdatingFromBefore4SeesWhatsNew()
        {
            // Before 4.0 the app kept the rate reminder's date but knew nothing of the what's new page.
            Start(("LastReminder", DaysAgo(2)));

            Press(Strings.Update, Strings.SkipUpdateButton);
            // Only the reminder's date is saved, with no 4.0 mark, so what's new follows the
            // update prompt.
            Assert.True(AndroidSystem.WaitFor(() => Screen.Text().StartsWith("[page WhatsNewPage]")), Screen.Text());
        }
    }
}
