/*
 * Rates air quality on a scale from 0 to 5, with -1 meaning no rating. IndexFor maps one pollutant
 * concentration to a step using fixed upper bounds for each pollutant. GetIndex finds the newest
 * timestamp among recognized pollutants, keeps the readings within 75 * 60 of it, and returns the
 * highest step among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Models;

namespace Common.AirQuality
{
    // https://op.europa.eu/en/publication-detail/-/publication/85caf847-870e-11e8-ac6a-01aa75ed71a1
    // https://www.lung.org/clean-air/outdoors/who-do-i-need-to-protect/air-quality-index

    public class EUAirQuality
    {
        /// <summary>
        /// Accepted pollutant names, compared after upper-casing. Both spellings of PM2.5 are
        /// listed so either form gets a rating.
        /// </summary>
        private static readonly string[] sensors = new[]
        {
            "PM2.5",
            "PM25",
            "PM10",
            "CO",
            "O3",
            "NO2",
            "SO2",
            "C6H6"
        };

        public static int GetIndex(List<StationSensorData> readings)
        {
            // Only recognized pollutants with a positive timestamp set the reference time. A null
            // readings list leaves this null through the null-conditional chain, which gives -1
            // below.
            var latestReadingDate = readings
                ?.Where(x => sensors.Contains(x.Name?.ToUpperInvariant()))
                .Select(x => x.Timestamp)
                .Where(x => x > 0)
                .SafeMax();

            if (!latestReadingDate.HasValue)
            {
                return -1;
            }

            // Keeps readings at most 4500 Timestamp units older than the reference, so a reference
            // of 10000 keeps 5500 but drops 5499. Unrecognized names still pass here, but IndexFor
            // scores them -1, so they decide the result only when nothing else is rated.
            return readings
                       ?.Where(x => latestReadingDate.Value - x.Timestamp <= 75 * 60)
                       .SafeMax(x => (int?) IndexFor(x.Name, x.Value)) ?? -1;
        }

        public static int IndexFor(string sensor, double value)
        {
            // Upper-casing makes the match ignore case, so "pm10" and "PM10" rate the same. A null
            // name stays null and fails the list check.
            sensor = sensor?.ToUpperInvariant();
            
            if (!sensors.Contains(sensor))
            {
                return -1;
            }
            
            // Each band is an inclusive upper bound. A PM2.5 value of 22 is above 20 and at most
            // 25, so it returns 2. A value above the last bound returns 5, and a negative value
            // returns -1.
            if (sensor == "PM25" || sensor == "PM2.5")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 10) return 0;
                if (value <= 20) return 1;
                if (value <= 25) return 2;
                if (value <= 50) return 3;
                if (value <= 75) return 4;
                return 5;
            }

            if (sensor == "PM10")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 20) return 0;
                if (value <= 40) return 1;
                if (value <= 50) return 2;
                if (value <= 100) return 3;
                if (value <= 150) return 4;
                return 5;
            }

            if (sensor == "O3")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 50) return 0;
                if (value <= 100) return 1;
                if (value <= 130) return 2;
                if (value <= 240) return 3;
                if (value <= 380) return 4;
                return 5;
            }

            if (sensor == "NO2")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 40) return 0;
                if (value <= 90) return 1;
                if (value <= 120) return 2;
                if (value <= 230) return 3;
                if (value <= 340) return 4;
                return 5;
            }

            if (sensor == "SO2")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 100) return 0;
                if (value <= 200) return 1;
                if (value <= 350) return 2;
                if (value <= 500) return 3;
                if (value <= 750) return 4;
                return 5;
            }

            if (sensor == "C6H6")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 2) return 0;
                if (value <= 4) return 1;
                if (value <= 5) return 2;
                if (value <= 10) return 3;
                if (value <= 15) return 4;
                return 5;
            }

            if (sensor == "CO")
            {
                if (value < 0)
                {
                    return -1;
                }
                // Same inclusive banding on a much larger range: 9000 is above 8000 and at most
                // 10000, so it gives 2.
                if (value <= 4000) return 0;
                if (value <= 8000) return 1;
                if (value <= 10000) return 2;
                if (value <= 15000) return 3;
                if (value <= 20000) return 4;
                return 5;
            }

            return -1;
        }
    }
}
