/*
 * A latitude and longitude pair that locates a station transfer object.
 */
namespace Common.Models.OpenAirQuality
{
    public class CoordinatesDto
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
