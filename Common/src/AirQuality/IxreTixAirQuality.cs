/*
 * Rates readings by how far each one exceeds its own norm, on the same 0 to 5 scale with -1 for no
 * rating. GetIndex takes the newest positive timestamp over all readings, whatever the pollutant
 * name, keeps those within 75 * 60 of it, and returns the highest IndexFor result.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Models;

namespace Common.AirQuality
{
    // http://www.ixretix.pl/AirQuality.html

    public static class IxreTixAirQuality
    {
        public static int GetIndex(List<StationSensorData> readings)
        {
            var latestReadingDate = readings
                ?.Select(x => x.Timestamp)
                .Where(x => x > 0)
                .SafeMax();

            if (!latestReadingDate.HasValue)
            {
                return -1;
            }

            return readings
                       ?.Where(x => latestReadingDate.Value - x.Timestamp <= 75 * 60)
                       .SafeMax(x => (int?) IndexFor(x.Value, x.Norm)) ?? -1;
        }

        public static int IndexFor(double? value, double? norm)
        {
            // A missing value, a missing norm, or a zero norm (which would divide by zero) gives
            // -1.
            if (!value.HasValue || !norm.HasValue || norm == 0)
            {
                return -1;
            }

            // A value of 30 with a norm of 25 is 120 percent, which falls in the band above 100
            // and up to 150, so it returns 2.
            var percentOfNorm = value.Value / norm.Value * 100;

            if (percentOfNorm < 0)
            {
                return -1;
            }
            if (percentOfNorm <= 50) return 0;
            if (percentOfNorm <= 100) return 1;
            if (percentOfNorm <= 150) return 2;
            if (percentOfNorm <= 200) return 3;
            if (percentOfNorm <= 300) return 4;
            return 5;
        }
    }
}
