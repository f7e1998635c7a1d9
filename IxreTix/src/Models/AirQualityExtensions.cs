/*
 * Reads a station's level on the index chosen in settings and names it. The setting (EU by
 * default) is used as a position in AirQualityIndexes, and a null station or null list gives null.
 * CurrentAirQuality lower-cases the chosen name.
 */
using System.Linq;
using Common.Models;
using IxreTix.Helpers;
using IxreTix.Resources;

namespace IxreTix.Models
{
    /// <summary>
    /// The level of the index chosen in the settings (0 EU, 1 IxreTix); -1 or null is no data.
    /// </summary>
    public static class AirQualityExtensions
    {
        public static int? CurrentAirQualityIndex(this IAirQuality airQuality)
        {
            var index = ColorHelper.settingsService.GetSetting(SettingsKey.AirQualityIndexKey, AirQualityIndex.EU);
            return airQuality?.AirQualityIndexes?.ElementAtOrDefault((int)index);
        }

        public static string CurrentAirQuality(this IAirQuality airQuality)
        {
            var names = new[]
            {
                Strings.VeryGood,
                Strings.Good,
                Strings.Moderate,
                Strings.Unhealthy,
                Strings.VeryUnhealthy,
                Strings.Hazardous
            };
            var index = airQuality.CurrentAirQualityIndex();
            // Example: level 2 picks Strings.Moderate, while 6 or -1 falls outside 0..5 and gives
            // NoData; a null index fails both comparisons and also gives NoData.
            var name = index >= 0 && index < names.Length ? names[index.Value] : Strings.NoData;
            return name.ToLower();
        }
    }
}
