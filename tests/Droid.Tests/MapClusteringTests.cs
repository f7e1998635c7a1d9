// Station pins on the map page: grouped into clusters at a wide view, single once zoomed in, chosen
// through a pin's info window; a station on a line between grid cells is shown once; stations bound
// before the map is ready are shown once it is.
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Host;
using Common.Models;
using IxreTix.Controls;
using IxreTix.Droid;
using IxreTix.Droid.CustomRenderers;
using IxreTix.Droid.MapClusterer;
using IxreTix.Models;
using IxreTix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Droid.Tests
{
    [Collection("Device")]
    public class MapClusteringTests
    {
        // Moves the camera as the user would and waits for the markers: cluster titles, or "pin" for a station.
        static void ShowsAt(GoogleMap map, double south, double west, double north, double east, params string[] markers)
        {
            // The stub's MoveCamera sets the region and raises CameraChange; the markers may
            // follow later, which is why the check waits.
            AndroidSystem.Run(() => map.MoveCamera(new LatLngBounds(new LatLng(south, west), new LatLng(north, east))));
            // Clusters carry a title and single stations have none, so they show as "pin"; sorting
            // lets any marker order match.
            string Shown() => string.Join(", ", map.Markers.Select(m => m.Options.Title ?? "pin").OrderBy(t => t));
            // On failure, the message shows the markers that were actually on the map.
            Assert.True(AndroidSystem.WaitFor(() => Shown() == string.Join(", ", markers)), AndroidSystem.Run(Shown));
        }

        [Fact]
        public void StationsClusterAtAWideViewAndSplitWhenZoomedIn()
        {
            DeviceFixture.Tap(Strings.SmogMap);
            Assert.True(AndroidSystem.WaitFor(() => Screen.Find<StationsMap>().Any()));
            // The renderer's control holds the map, here the stub GoogleMap whose Markers list is
            // read directly.
            var map = AndroidSystem.Run(() => ((StationsMapRenderer)Platform.GetRenderer(Screen.Find<StationsMap>().Single())).Control.Map);
            Assert.True(AndroidSystem.WaitFor(() => map.Markers.Any()));
            try
            {
                var twoStations = string.Format(Strings.ClusterAnnotationTitleFormat, 2);
                // At 48–53°N, 13–24°E the stations form two clusters of two, plus two single pins.
                ShowsAt(map, 48, 13, 53, 24, twoStations, twoStations, "pin", "pin");
                // Zoomed in to a box about 0.2° across around 52.2°N 21.0°E, two stations show as
                // separate pins.
                ShowsAt(map, 52.1, 20.9, 52.3, 21.1, "pin", "pin");
            }
            finally
            {
                AndroidSystem.Back();
            }
        }

        [Fact]
        public void StationChosenInItsInfoWindowIsShownOnTheMainPage()
        {
            DeviceFixture.Tap(Strings.SmogMap);
            Assert.True(AndroidSystem.WaitFor(() => Screen.Find<StationsMap>().Any()));
            var map = AndroidSystem.Run(() => ((StationsMapRenderer)Platform.GetRenderer(Screen.Find<StationsMap>().Single())).Control.Map);
            try
            {
                ShowsAt(map, 52.1, 20.9, 52.3, 21.1, "pin", "pin");
                // Tapping the pin opens its info window, which names the station; tapping that
                // name chooses the station.
                DeviceFixture.Tap("pin 52.16,21.03");
                DeviceFixture.WaitForScreen("Warszawa Ursynów");
                DeviceFixture.Tap("Warszawa Ursynów");
                PagesTests.WaitForPage("MainPage", "Warszawa Ursynów");
            }
            finally
            {
                // Choosing Kraków Krasińskiego again restores the station the other tests expect
                // on the main page.
                PagesTests.ChooseStation("krakow", "al. Krasińskiego", "Berlin, DE");
                PagesTests.WaitForPage("MainPage", "Kraków Krasińskiego");
            }
        }

        [Fact]
        public void StationsBoundBeforeTheMapIsReadyAreShownOnceItIs()
        {
            var map = AndroidSystem.Run(() =>
            {
                var stationsMap = new StationsMap();
                // This renderer is never put on a page, and the stations are set only after
                // SetElement.
                var renderer = new StationsMapRenderer(MainActivity.Current);
                renderer.SetElement(stationsMap);
                stationsMap.Stations = new List<PinData> { new PinData { Station = new Station(), Position = new Position(50, 20), Color = Color.Green } };
                return renderer.Control.Map;
            });

            ShowsAt(map, 49, 19, 51, 21, "pin");
        }

        [Fact]
        public void StationOnAGridLineIsCountedOnce()
        {
            // The station sits at 50,20, exactly the north-east corner of the region below, where
            // grid cells meet.
            var station = new StationAnnotation { Coordinate = new LatLng(50, 20) };
            var manager = new ClusteringManager(new List<IAnnotation> { station });
            var region = new VisibleRegion(new LatLngBounds(new LatLng(41, 11), new LatLng(50, 20)));

            var shown = manager.ClusteredAnnotationsWithinMapRect(manager.CalculateGrid(region), region, 400);

            // The result must be the single station itself, neither a cluster nor a second copy of
            // it.
            Assert.Same(station, Assert.Single(shown));
        }
    }
}
