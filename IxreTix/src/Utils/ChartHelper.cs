/*
 * Turns a station's readings for one sensor into a 24-hour chart. Readings are keyed by local
 * hour, and 25 hourly points from one day ago to now are looked up. Hidden points at both ends are
 * then trimmed. Fewer than three visible points give an empty chart with default labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using Common.Models;
using IxreTix.Models;
using Xamarin.Forms;

namespace IxreTix.Utils 
{
    public static class ChartHelper 
    {
        public static (ChartPoint[] points, string[] xAxisLabels) GetChart24hData(StationAllData stationData, string sensorName, double norm) 
        {
            var readings = stationData?.Data?.FirstOrDefault(x => x.Name == sensorName)?.AllReadings;
            if (readings == null) 
            {
                return (new ChartPoint[0], GetDefaultLabels());
            }

            var date = DateTime.Now.AddDays(-1);
            var dataDict = ToDictionary(readings);

            var labels = new List<string>();
            var fullLabels = new List<string>();
            var points = new List<ChartPoint>();

            // Every spacing-th hour gets an axis label, starting at the second point: with spacing
            // 3 these are i = 1, 4, 7 and so on.
            var spacing = Device.Idiom == TargetIdiom.Tablet ? 2 : 3;

            for (var i = 0; i <= 24; i++) 
            {
                var key = date.AddHours(i).ToString("yyyy-MM-dd HH", CultureInfo.InvariantCulture);
                var labelX = $"{date.AddHours(i).ToString("HH", CultureInfo.InvariantCulture)}:00";

                var value = 0.0;
                var isVisible = false;
                if (dataDict.ContainsKey(key)) 
                {
                    // A missing hour or a null value is plotted as 0 but hidden.
                    value = dataDict[key].Value ?? 0;
                    isVisible = dataDict[key].Value != null;
                }

                // This is the value as a percentage of the norm: a value of 30 with a norm of 50
                // gives 60.
                var percentage = (int) Math.Round(value / norm * 100);
                // A norm of exactly 5 shows the value with one decimal; any other norm truncates
                // it to an integer.
                points.Add(new ChartPoint() 
                {
                    ToolTip = Math.Abs(norm - 5) < double.Epsilon
                        ? $"{value:F1} μg/m³\n{percentage}%\n{labelX}"
                        : $"{(int) value} μg/m³\n{percentage}%\n{labelX}",
                    Value = value,
                    IsVisible = isVisible
                });
                fullLabels.Add(i > 0 && (i - 1) % spacing == 0 ? labelX : "");
                labels.Add(labelX);
            }

            // Trimming removes items from all three lists together, so their indices stay aligned.
            while (points.Any() && !points.Last().IsVisible) 
            {
                points.RemoveAt(points.Count - 1);
                fullLabels.RemoveAt(fullLabels.Count - 1);
                labels.RemoveAt(labels.Count - 1);
            }

            while (points.Any() && !points.First().IsVisible) 
            {
                points.RemoveAt(0);
                fullLabels.RemoveAt(0);
                labels.RemoveAt(0);
            }

            // When fewer than 9 points are left, every hour is labelled instead of every
            // spacing-th one.
            if (fullLabels.Count < 9) 
            {
                fullLabels = labels;
            }

            return points.Count(x => x.IsVisible) < 3 
                ? (new ChartPoint[0], GetDefaultLabels()) 
                : (points.ToArray(), fullLabels.ToArray());
        }

        private static string[] GetDefaultLabels() 
        {
            // Gives 24 labels, with text at 01:00, 04:00, 07:00 and every third hour after that.
            return Enumerable.Range(0, 24).Select(x => x > 0 && (x - 1) % 3 == 0 ? $"{x:00}:00" : "").ToArray();
        }

        private static string GetKey(DateTime date) 
        {
            // Minutes above 30 round up to the next hour: 14:45 maps to the 15 key, while 14:30
            // stays at 14.
            if (date.Minute > 30) 
            {
                date = date.AddHours(1);
            }

            return date.ToString("yyyy-MM-dd HH", CultureInfo.InvariantCulture);
        }

        private static IDictionary<string, SensorDataEntry> ToDictionary(IEnumerable<SensorDataEntry> readings) 
        {
            var dict = new Dictionary<string, SensorDataEntry>();

            // Iterating in reverse means that when readings share a key, the one earliest in the
            // input is written last and wins.
            foreach (var reading in readings.Reverse()) 
            {
                var date = reading.Timestamp.LocalFromEpoch();
                dict[GetKey(date)] = reading;
            }

            return dict;
        }
    }
}
