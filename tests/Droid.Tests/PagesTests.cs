// The app's pages reached from the main page as a user does: stations list and search, rankings, the
// chart's sensors, the air-quality and info pages; how the main page's gauge and chart are drawn.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Host;
using Common.Models;
using IxreTix.Controls;
using IxreTix.Droid;
using IxreTix.Droid.CustomRenderers;
using IxreTix.Models;
using IxreTix.Resources;
using ObtaRen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Bitmap = Android.Graphics.Bitmap;
using Canvas = Android.Graphics.Canvas;

namespace Droid.Tests
{
    [Collection("Device")]
    public class PagesTests
    {
        readonly DeviceFixture device;

        public PagesTests(DeviceFixture device) => this.device = device;

        // The visible page without the home screen's widgets.
        internal static string Page() => Screen.Text().Split("[widget ")[0];

        /// <summary>
        /// A page's text starts with "[page Name]"; on failure the message shows the whole screen.
        /// </summary>
        internal static void WaitForPage(string page, string text = "") =>
            Assert.True(AndroidSystem.WaitFor(() => Page().StartsWith($"[page {page}]") && Page().Contains(text)), Screen.Text());

        // Searches the stations list and chooses the street shown; the other one must be filtered out.
        internal static void ChooseStation(string phrase, string street, string filteredOut)
        {
            // Waiting for the entry that must later vanish proves the full list was loaded before
            // the phrase is typed.
            DeviceFixture.Tap("[image search.png]");
            WaitForPage("StationsPage", filteredOut);
            Screen.Enter(Strings.StationName, phrase);
            // The wait holds only once the list both shows the wanted street and has dropped the
            // other entry.
            Assert.True(AndroidSystem.WaitFor(() => Page().Contains(street) && !Page().Contains(filteredOut)), Screen.Text());
            DeviceFixture.Tap(street);
        }

        [Fact]
        public void StationFoundBySearchIsShownOnTheMainPage()
        {
            try
            {
                // Diacritics are ignored; the other Berlin station (Karl-Marx-Allee) does not match.
                ChooseStation("neukolln", "Karl-Marx-Straße", "Karl-Marx-Allee");
                WaitForPage("MainPage", "Berlin Neukölln");
            }
            finally
            {
                ChooseStation("krakow", "al. Krasińskiego", "Berlin, DE");
                WaitForPage("MainPage", "Kraków Krasińskiego");
            }
        }

        [Fact]
        public void ScrollingToTheEndOfTheStationsListLoadsTheNextPage()
        {
            DeviceFixture.Tap("[image search.png]");
            WaitForPage("StationsPage", "Berlin, DE");
            try
            {
                // The first page holds the nearest 50 of the server's 52 cities; the farthest comes with the next.
                Assert.True(AndroidSystem.WaitFor(() => !Page().Contains("[image map.png] (disabled)")));
                Assert.True(AndroidSystem.WaitFor(() =>
                {
                    // Each check scrolls once more, until the farthest city appears.
                    Screen.Scroll();
                    return Page().Contains("Reykjavík, IS");
                }), Screen.Text());
            }
            finally
            {
                AndroidSystem.Back();
                WaitForPage("MainPage");
            }
        }

        // Ranked entries as "position title", your place first.
        static string[] Ranked()
        {
            var lines = Page().Split('\n').Select(l => l.Trim()).ToList();
            // Each line is paired with the line before it: when that earlier line is only a number
            // and a dot, such as "3.", the pair becomes "3. Praha, CZ", and every other line is
            // dropped.
            return lines.Skip(1).Select((l, i) => Regex.IsMatch(lines[i], @"^\d+\.$") ? $"{lines[i]} {l}" : null).Where(x => x != null).ToArray();
        }

        static void OpenRanking(string button)
        {
            DeviceFixture.Tap(button);
            WaitForPage("RankingPage");
            // Fewer than ten entries on the replacement server.
            DeviceFixture.WaitForScreen(Strings.TemporaryNotEnoughData);
            Screen.Press(Strings.Ok);
        }

        [Fact]
        public void RankingsPlaceTheStationWorstFirstOrReversed()
        {
            OpenRanking(Strings.SmogRanking);
            Assert.Contains(Strings.YourPlace, Page());
            // Kraków appears twice: first as your place, then at its rank in the list.
            Assert.Equal(new[] { "1. Kraków, PL", "1. Kraków, PL", "2. Warszawa, PL", "3. Praha, CZ", "4. Berlin, DE" }, Ranked());
            DeviceFixture.Tap("[image sortup]");
            // In reverse order your place reads 4, and the list runs from the best station,
            // Berlin, to Kraków.
            Assert.True(AndroidSystem.WaitFor(() => Ranked().SequenceEqual(new[] { "4. Kraków, PL", "1. Berlin, DE", "2. Praha, CZ", "3. Warszawa, PL", "4. Kraków, PL" })), Screen.Text());
            DeviceFixture.Tap("[image sortdown]");
            Assert.True(AndroidSystem.WaitFor(() => Ranked().FirstOrDefault() == "1. Kraków, PL"));
            AndroidSystem.Back();

            WaitForPage("MainPage");
            OpenRanking(Strings.CountryRanking);
            Assert.Contains(Strings.YourCountry, Page());
            // The country ranking follows the same pattern: your country, PL, comes first and then
            // its rank.
            Assert.Equal(new[] { "1. PL", "1. PL", "2. CZ", "3. DE" }, Ranked());
            AndroidSystem.Back();
            WaitForPage("MainPage");
        }

        [Fact]
        public void AirQualityPageLeadsToTheIndexAndNormPages()
        {
            // The level is taken from the station data the app saved for the main page, so the
            // page must show that same level.
            var level = device.Resolve<ISettingsService>().GetSetting<StationAllData>("StationData").CurrentAirQuality();
            DeviceFixture.Tap("[image info]");
            WaitForPage("AirQualityPage", level);
            Assert.DoesNotContain(Strings.NoIndexDesc, Page());

            DeviceFixture.Tap(Strings.ReadAboutIndexes);
            WaitForPage("AirQualityIndexesInfoPage", Strings.DailyAirQualityIndex);
            AndroidSystem.Back();
            WaitForPage("AirQualityPage");
            DeviceFixture.Tap(Strings.ReadAboutNorms);
            WaitForPage("AirQualityNormsInfoPage", Strings.InformationAboutReadings);
            AndroidSystem.Back();
            WaitForPage("AirQualityPage");
            AndroidSystem.Back();
            WaitForPage("MainPage");
        }

        [Fact]
        public void ChartButtonsSwitchTheChartToThatSensorAndItsNorm()
        {
            var pm10 = device.Resolve<ISettingsService>().GetSetting<StationAllData>("StationData").Data.Single(x => x.Name == "PM10");
            DeviceFixture.Tap("[PM10]");
            // The norm is cast to int before formatting, as the page shows it.
            Assert.True(AndroidSystem.WaitFor(() => Page().Contains(pm10.FullName) && Page().Contains(string.Format(Strings.NormFormat, (int)pm10.Norm))), Screen.Text());
            // Back to the sensor the chart starts with.
            DeviceFixture.Tap("[PM2.5]");
        }

        // The drawing operations a view makes on a canvas of the given size.
        static List<string> DrawnBy(Android.Views.View view, int width, int height)
        {
            // Drawn lists the operations the view recorded on this bitmap.
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            view.Draw(new Canvas(bitmap));
            return bitmap.Drawn;
        }

        [Fact]
        public void GaugeRingStaysInsideItsPaddingAndChartShowsValuesSetBeforeItIsDrawn()
        {
            var (gauge, chart) = AndroidSystem.Run(() =>
            {
                var gaugeRenderer = new GaugeChartRenderer(MainActivity.Current);
                // With padding 10 on a 100×100 canvas, every side of each arc's oval must lie
                // between 10 and 90.
                gaugeRenderer.SetElement(new GaugeChart { Padding = new Thickness(10), BarWidth = 4, Value = 50 });
                var chartRenderer = new LinearChartRenderer(MainActivity.Current);
                var points = Enumerable.Range(1, 3).Select(i => new ChartPoint { Value = 10 * i, IsVisible = true }).ToArray();
                // The values are set before the first draw, so the chart has to draw its labels
                // rather than the no-data text.
                chartRenderer.SetElement(new LinearChart { NormValue = 25, XLabels = new[] { "03:00", "04:00", "05:00" }, ChartPoints = points });
                return (DrawnBy(gaugeRenderer, 100, 100), DrawnBy(chartRenderer.Control, 300, 170));
            });

            Assert.All(gauge.Where(op => op.StartsWith("arc ")), op =>
            {
                // The oval is the text between the first pair of parentheses, split on commas and
                // parsed without regard to culture.
                var oval = op.Split('(', ')')[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                Assert.True(oval.All(v => v >= 10 && v <= 90), op);
            });
            Assert.Contains(chart, op => op.StartsWith("text 03:00 "));
            Assert.DoesNotContain(chart, op => op.StartsWith($"text {Strings.NoDataOnChart} "));
        }

        [Fact]
        public void InfoPageShowsVersionAndLicencesAndUploadsLogsForAnIssue()
        {
            DeviceFixture.Tap(Strings.ApplicationInformation);
            // The manifest's versionName.
            WaitForPage("InfoPage", $"{Strings.Version} - 0.9.11");
            DeviceFixture.Tap(Strings.Licenses);
            WaitForPage("ThirdPartyLibrariesPage", "Newtonsoft.Json - MIT License");
            AndroidSystem.Back();

            WaitForPage("InfoPage");
            // Counting the intents first lets the wait below spot the new one.
            var started = AndroidSystem.Run(() => AndroidSystem.StartedIntents.Count);
            DeviceFixture.Tap(Strings.ReportIssue);
            DeviceFixture.WaitForScreen(Strings.WouldYouLikeToIncludeLogs);
            Screen.Press(Strings.Attach);
            Assert.True(AndroidSystem.WaitFor(() => AndroidSystem.StartedIntents.Count > started));

            // The subject names the upload, which the server keeps under that id with the app's log.
            var mail = (Intent)AndroidSystem.Run(() => AndroidSystem.StartedIntents.Last()).Extras.Get(Intent.ExtraIntent);
            // The subject starts with two numbers in brackets, such as "[12.34] ", and the upload
            // is found on the server as a file ending "_12_34".
            var id = Regex.Match((string)mail.Extras.Get(Intent.ExtraSubject), @"^\[(\d+)\.(\d+)\] ");
            Assert.True(id.Success);
            var uploaded = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "IxreTixServer"), $"*_{id.Groups[1]}_{id.Groups[2]}");
            var log = File.ReadAllText(device.Resolve<IFileSystem>().GetFullPath(Logger.LogsFilePath));
            // The uploaded text must be the start of the current log, which may have grown since
            // the upload.
            Assert.StartsWith(File.ReadAllText(Assert.Single(uploaded)), log);
            AndroidSystem.Back();
            WaitForPage("MainPage");
        }
    }
}
