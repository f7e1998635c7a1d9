using System.Collections.Generic;

namespace Common.Models
{
    /// <summary>
    /// A single pollutant reading. Norm is optional; without it the IxreTix index is -1.
    /// </summary>
    public class StationSensorData
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public double Value { get; set; }
        public double? Norm { get; set; }
        /// <summary>
        /// Epoch seconds; the index code compares these within a 75-minute window.
        /// </summary>
        public long Timestamp { get; set; }

        public List<SensorDataEntry> AllReadings { get; set; }

        public string LocalDate => Timestamp.ToDateString();

        public override string ToString() => $"{Value:F2} ({LocalDate})";
    }
}
