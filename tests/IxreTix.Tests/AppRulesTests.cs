using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Models;
using IxreTix.Converters;
using IxreTix.Helpers;
using IxreTix.Models;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;
using Xunit;

namespace IxreTix.Tests
{
    public class AppRulesTests
    {
        class IndexSetting : ISettingsService
        {
            public AirQualityIndex Index;
            public T GetSetting<T>(string key, T defaultValue = default) => key == "AirQualityIndex" ? (T) (object) Index : defaultValue;
            public void SetSetting<T>(string key, T value) { }
        }

        static void UseIndex(AirQualityIndex index) => ColorHelper.settingsService = new IndexSetting { Index = index };

        static StationAllData Readings(Dictionary<int, double?> valueBySlot)
        {
            // Slot i is the hour i hours after this moment yesterday, as the chart lays them out.
            var start = DateTime.Now.AddDays(-1);
            var entries = valueBySlot.Select(x =>
            {
                var t = start.AddHours(x.Key);
                return new SensorDataEntry { Timestamp = new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0).ToEpoch(), Value = x.Value };
            }).ToList();
            return new StationAllData { Data = new List<StationSensorData> { new StationSensorData { Name = "PM10", AllReadings = entries } } };
        }

        [Fact]
        public void ChartKeepsTheSpanWithDataAndLabelsEveryThirdHour()
        {
            var values = Enumerable.Range(5, 16).ToDictionary(i => i, i => i == 10 ? null : (double?) 25);
            var (points, labels) = ChartHelper.GetChart24hData(Readings(values), "PM10", 50);

            var hour = $"{DateTime.Now.AddDays(-1).AddHours(5):HH}:00";
            Assert.Equal(16, points.Length);
            Assert.Equal($"25 μg/m³\n50%\n{hour}", points[0].ToolTip);
            Assert.False(points[5].IsVisible);
            Assert.Equal(0, points[5].Value);
            Assert.Equal(16, labels.Length);
            Assert.Equal(new[] { 2, 5, 8, 11, 14 }, labels.Select((l, i) => (l, i)).Where(x => x.l != "").Select(x => x.i));
        }

        [Fact]
        public void ChartWithFewerThanThreeReadingsShowsNoData()
        {
            var (points, labels) = ChartHelper.GetChart24hData(Readings(new Dictionary<int, double?> { [3] = 10, [4] = 12 }), "PM10", 50);

            Assert.Empty(points);
            Assert.Equal(24, labels.Length);
            Assert.Equal("01:00", labels[1]);
        }

        [Fact]
        public void LevelAndColourFollowTheChosenIndex()
        {
            var station = new Station { AirQualityIndexes = new List<int?> { 0, 3 } };

            UseIndex(AirQualityIndex.EU);
            Assert.Equal(0, station.CurrentAirQualityIndex());
            Assert.Equal("very good", station.CurrentAirQuality());
            Assert.Equal(ColorHelper.Yellow, ColorHelper.SensorToColor("PM10", 45, 50));
            Assert.Equal(ColorHelper.DarkGreen, new AirQualityToColorConverter().Convert(station, typeof(Color), null, null));

            UseIndex(AirQualityIndex.DailyAirQuality);
            Assert.Equal(3, station.CurrentAirQualityIndex());
            Assert.Equal("unhealthy", station.CurrentAirQuality());
            Assert.Equal(ColorHelper.Green, ColorHelper.SensorToColor("PM10", 45, 50));
            Assert.Equal(ColorHelper.Orange, new AirQualityToColorConverter().Convert(station, typeof(Color), null, null));
        }

        [Fact]
        public void MissingIndexIsNoDataInGray()
        {
            UseIndex(AirQualityIndex.DailyAirQuality);
            var station = new Station { AirQualityIndexes = new List<int?> { -1, -1 } };

            Assert.Equal(-1, station.CurrentAirQualityIndex());
            Assert.Equal("no data", station.CurrentAirQuality());
            Assert.Equal("no data", new Station().CurrentAirQuality());
            Assert.Equal(ColorHelper.Gray, new AirQualityToColorConverter().Convert(station, typeof(Color), null, null));
            Assert.Equal(ColorHelper.Gray, ColorHelper.SensorToColor("PM10", 45, null));
        }

        [Fact]
        public void BoolConvertersPickTheirValues()
        {
            var opacity = new BoolToObjectConverter { OnTrue = "0.3", OnFalse = "1.0" };

            Assert.Equal("0.3", opacity.Convert(true, typeof(double), null, null));
            Assert.Equal("1.0", opacity.Convert(false, typeof(double), null, null));
            Assert.Equal(false, new BoolToOppositeConverter().Convert(true, typeof(bool), null, null));
            Assert.Equal(true, new NotNullConverter().Convert(new RankingItem(), typeof(bool), null, null));
            Assert.Equal(false, new NotNullConverter().Convert(null, typeof(bool), null, null));
        }
    }
}
