using System;

namespace Common.Models.OpenAirQuality
{
    /// <summary>
    /// Holds one moment as both a UTC time and a local time.
    /// </summary>
    public class DateDto
    {
        public DateTime UTC { get; set; }
        public DateTime Local { get; set; }
    }
}
