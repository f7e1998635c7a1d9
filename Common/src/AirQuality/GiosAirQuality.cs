/*
 * Computes a 0 to 5 air-quality index from station readings using GIOS per-pollutant thresholds.
 * GetIndex finds the newest timestamp among recognised pollutants, then takes the worst band that
 * IndexFor gives for any reading within 75 minutes of it. IndexFor upper-cases the name and
 * returns -1 for unknown names or negative values, so such readings never raise the maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Models;

namespace Common.AirQuality
{
    // https://powietrze.gios.gov.pl
    // http://powietrze.gios.gov.pl/pjp/current/aqindex/description
    // https://powietrze.gios.gov.pl/pjp/content/api
    // http://powietrze.gios.gov.pl/pjp/rius?locale=pl

    public static class GiosAirQuality
    {
        /// <summary>
        /// Names are compared after upper-casing, so "pm2.5" matches too. Both PM2.5 spellings are
        /// listed so either form is accepted, and IndexFor treats them as one pollutant.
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

        /// <summary>
        /// Returns the newest reading time (epoch seconds) and the worst index in the 75-minute
        /// window.
        /// </summary>
        public static (long, int) GetIndex(List<StationSensorData> readings)
        {
            // Only readings with a recognised name and a positive timestamp set the newest time,
            // so a newer reading from an unknown sensor cannot move the window.
            var latestReadingDate = readings
                ?.Where(x => sensors.Contains(x.Name?.ToUpperInvariant()))
                .Select(x => x.Timestamp)
                .Where(x => x > 0)
                .SafeMax();

            // Empty input, or input with no recognised or timestamped reading, ends up here.
            if (!latestReadingDate.HasValue)
            {
                // With no usable timestamp, returns the current time along with -1.
                return (DateTime.UtcNow.ToEpoch(), -1);
            }

            // The window is 75 * 60 = 4500 seconds back from the newest reading, and the highest
            // band wins. With a newest time of 10000, a reading at 6000 counts (gap of 4000) but
            // one at 5000 does not (gap of 5000).
            var aqi = readings
                          ?.Where(x => latestReadingDate.Value - x.Timestamp <= 75 * 60)
                          .SafeMax(x => (int?) IndexFor(x.Name, x.Value)) ?? -1;

            // The newest time is returned even when every in-window value maps to -1.
            return (latestReadingDate.Value, aqi);
        }

        /// <summary>
        /// Uses the same 0 to 5 banding as the EU scale, with GIOS thresholds; e.g. PM2.5 30 gives
        /// 1.
        /// </summary>
        public static int IndexFor(string sensor, double value)
        {
            // A null name stays null here, fails the membership check and gives -1.
            sensor = sensor?.ToUpperInvariant();

            if (!sensors.Contains(sensor))
            {
                return -1;
            }

            if (sensor == "PM25" || sensor == "PM2.5")
            {
                if (value < 0)
                {
                    return -1;
                }
                // Upper bounds are inclusive: 13 gives 0 and 13.1 gives 1.
                if (value <= 13) return 0;
                if (value <= 35) return 1;
                if (value <= 55) return 2;
                if (value <= 75) return 3;
                if (value <= 110) return 4;
                return 5;
            }

            if (sensor == "PM10")
            {
                if (value < 0)
                {
                    return -1;
                }
                // PM10 50 gives 1 and 50.5 gives 2.
                if (value <= 20) return 0;
                if (value <= 50) return 1;
                if (value <= 80) return 2;
                if (value <= 110) return 3;
                if (value <= 150) return 4;
                return 5;
            }

            if (sensor == "O3")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 70) return 0;
                if (value <= 120) return 1;
                if (value <= 150) return 2;
                if (value <= 180) return 3;
                if (value <= 240) return 4;
                return 5;
            }

            if (sensor == "NO2")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 40) return 0;
                if (value <= 100) return 1;
                if (value <= 150) return 2;
                if (value <= 200) return 3;
                if (value <= 400) return 4;
                return 5;
            }

            if (sensor == "SO2")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 50) return 0;
                if (value <= 100) return 1;
                if (value <= 200) return 2;
                if (value <= 350) return 3;
                if (value <= 500) return 4;
                return 5;
            }

            if (sensor == "C6H6")
            {
                if (value < 0)
                {
                    return -1;
                }
                if (value <= 6) return 0;
                if (value <= 11) return 1;
                if (value <= 16) return 2;
                if (value <= 21) return 3;
                if (value <= 51) return 4;
                return 5;
            }

            if (sensor == "CO")
            {
                if (value < 0)
                {
                    return -1;
                }
                // CO uses much larger thresholds than the other pollutants, so 2500 still gives 0.
                if (value <= 3000) return 0;
                if (value <= 7000) return 1;
                if (value <= 11000) return 2;
                if (value <= 15000) return 3;
                if (value <= 21000) return 4;
                return 5;
            }

            return -1;
        }
    }
}
