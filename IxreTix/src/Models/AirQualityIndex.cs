/*
 * Enumerates the two air quality index choices, fixed at 0 and 1.
 */
namespace IxreTix.Models
{
    public enum AirQualityIndex
    {
        EU = 0,
        DailyAirQuality = 1
    }
}
