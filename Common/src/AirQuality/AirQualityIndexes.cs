using System.Collections.Generic;
using Common.Models;

namespace Common.AirQuality
{
    public static class AirQualityIndexes
    {
        /// <summary>
        /// The GIOS index is computed only for its timestamp; the stored indexes are EU at position
        /// 0 and IxreTix at position 1.
        /// </summary>
        public static void SetIndexes(IAirQuality station, List<StationSensorData> readings)
        {
            var (timestamp, airQualityGios) = GiosAirQuality.GetIndex(readings);
            var airQualityEu = EUAirQuality.GetIndex(readings);
            
            station.AirQualityIndex = airQualityEu;
            station.Timestamp = timestamp;
            station.AirQualityIndexes = new List<int?>
            {
                airQualityEu,
                IxreTixAirQuality.GetIndex(readings)
            };
        }
        
        
        /// <summary>
        /// selectedIndex 1 selects IxreTix; any other value uses the EU scale.
        /// </summary>
        public static int GetIndex(int selectedIndex, StationSensorData sensor)
        {
            if (selectedIndex == 1) /* IxreTix */
            {
                return IxreTixAirQuality.IndexFor(sensor.Value, sensor.Norm);
            }
            
            return EUAirQuality.IndexFor(sensor.Name, sensor.Value);
        }
    }
}
