/*
 * Gathers everything shown for one station: its identity, the station record, index values, the
 * latest timestamp and per-pollutant readings, with date strings derived from the timestamp.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class StationAllData : IAirQuality
    {
        public string StationId { get; set; }
        public string LocationName { get; set; }
        public string StationName { get; set; }
        public Station Station { get; set; }
        public int? AirQualityIndex { get; set; }
        public List<int?> AirQualityIndexes { get; set; }
        public long Timestamp { get; set; }

        /// <summary>
        /// One entry per pollutant, each carrying its own list of readings.
        /// </summary>
        public List<StationSensorData> Data { get; set; }

        public string LocalDate => Timestamp.ToDateString();
        public string DisplayDate => Timestamp.ToDisplayDateString();

        public override string ToString() => StationName + " (" + LocalDate + ")";
    }
}
