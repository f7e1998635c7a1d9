using System.Collections.Generic;

namespace Common.Models
{
    public interface IAirQuality
    {
        int? AirQualityIndex { get; set; }
        long Timestamp { get; set; }
        /// <summary>
        /// Each entry is nullable, so the list can hold missing values between numbers.
        /// </summary>
        List<int?> AirQualityIndexes { get; set; }
    }
}
