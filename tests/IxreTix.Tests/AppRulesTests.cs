/*
 * Covers the 24-hour chart built from hourly readings, the sensor colour under each air quality
 * index, and the date cell's binding. The colour tests swap ColorHelper's static settingsService
 * for a stub, so each colour test sets the index itself before asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Models;
using IxreTix.Cells;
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
            /// <summary>
            /// Only "AirQualityIndex" is answered; any other key gets its default, and writes are
            /// dropped.
            /// </summary>
            public T GetSetting<T>(string key, T defaultValue = default) => key == "AirQualityIndex" ? (T) (object) Index : defaultValue;
            public void SetSetting<T>(string key, T value) { }
        }

        static void UseIndex(AirQualityIndex index) => ColorHelper.settingsService = new IndexSetting { Index = index };

        // Slot i is the hour i hours after start (this moment yesterday), as the chart lays them out.
        static StationAllData Readings(Dictionary<int, double?> valueBySlot, DateTime start)
        {
            var entries = valueBySlot.Select(x =>
            {
                var t = start.AddHours(x.Key);
                // Timestamps are cut to the whole hour, as the chart's hourly slots expect.
                return new SensorDataEntry { Timestamp = new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0).ToEpoch(), Value = x.Value };
            }).ToList();
            return new StationAllData { Data = new List<StationSensorData> { new StationSensorData { Name = "PM10", AllReadings = entries } } };
        }

        [Fact]
        public void ChartKeepsTheSpanWithDataAndLabelsEveryThirdHour()
        {
            // Slots 5 to 20 each hold 25, except slot 10, which has no value. Slot 10 is point 5
            // in the result.
            var values = Enumerable.Range(5, 16).ToDictionary(i => i, i => i == 10 ? null : (double?) 25);
            var start = DateTime.Now.AddDays(-1);
            var (points, labels) = ChartHelper.GetChart24hData(Readings(values, start), "PM10", 50);

            var hour = $"{start.AddHours(5):HH}:00";
            Assert.Equal(16, points.Length);
            // The tooltip shows 25 of a norm of 50 as 50%.
            Assert.Equal($"25 μg/m³\n50%\n{hour}", points[0].ToolTip);
            Assert.False(points[5].IsVisible);
            Assert.Equal(0, points[5].Value);
            Assert.Equal(16, labels.Length);
            Assert.Equal(new[] { 2, 5, 8, 11, 14 }, labels.Select((l, i) => (l, i)).Where(x => x.l != "").Select(x => x.i));
        }

        [Fact]
        public void ChartWithFewerThanThreeReadingsShowsNoData()
        {
            // Only two readings are given, one short of the three the chart needs.
            var (points, labels) = ChartHelper.GetChart24hData(Readings(new Dictionary<int, double?> { [3] = 10, [4] = 12 }, DateTime.Now.AddDays(-1)), "PM10", 50);

            Assert.Empty(points);
            Assert.Equal(24, labels.Length);
            Assert.Equal("01:00", labels[1]);
        }

        [Fact]
        public void SensorColourFollowsTheChosenIndex()
        {
            UseIndex(AirQualityIndex.EU);
            // The same 45 of 50 is yellow under the EU index and green under DailyAirQuality.
            Assert.Equal(ColorHelper.Yellow, ColorHelper.SensorToColor("PM10", 45, 50));

            UseIndex(AirQualityIndex.DailyAirQuality);
            Assert.Equal(ColorHelper.Green, ColorHelper.SensorToColor("PM10", 45, 50));
        }

        [Fact]
        public void DateCellShowsTheDateItsViewModelSets()
        {
            var cell = new DatePickerCell { Placeholder = "none" };
            cell.SetBinding(DatePickerCell.CurrentValueProperty, "Date");

            cell.BindingContext = new { Date = (DateTime?) new DateTime(2026, 12, 14) };

            Assert.Equal(new DateTime(2026, 12, 14).ToString("d"), cell.Detail);
        }

        [Fact]
        public void SensorWithoutNormIsGray()
        {
            UseIndex(AirQualityIndex.DailyAirQuality);
            // With no norm, no share can be worked out, so the colour is gray.
            Assert.Equal(ColorHelper.Gray, ColorHelper.SensorToColor("PM10", 45, null));
        }
    }
}
