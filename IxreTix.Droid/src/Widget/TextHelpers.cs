/*
 * Formats a sensor reading as a percent of its norm, or, without a norm, as μg/m³ rounded to one
 * decimal.
 */
using System;
using Common.Models;

namespace IxreTix.Droid.Widget
{
    public static class TextHelpers
    {
        public static string GetValueString(StationSensorData sensorData)
        {
            if (sensorData == null)
            {
                return Resources.Strings.NoDataShort;
            }

            if (sensorData.Norm == null)
            {
                return Math.Round(sensorData.Value, 1) + " μg/m³";
            }

            return $"{GetPercent(sensorData)}%";
        }

        public static double GetPercent(StationSensorData sensorData)
        {
            // A zero norm gives 0; otherwise 37.5 against 50 gives 75. Norm must be non-null, as
            // GetValueString ensures.
            return sensorData.Norm == 0 ? 0 : (int)Math.Round(sensorData.Value / sensorData.Norm.Value * 100);
        }
    }
}
