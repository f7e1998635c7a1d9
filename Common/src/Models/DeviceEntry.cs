/*
 * Holds one device's registration: its ids, linked station, last air-quality reading, and alert
 * settings with up to three TimeDto alert times.
 */
namespace Common.Models
{
    public class DeviceEntry
    {
        public string DeviceId { get; set; }
        public string OperationSystem { get; set; }
        public string StationId { get; set; }
        public int LastAirQuality { get; set; }

        public AlertType AlertType { get; set; }
        public int AirQualityTreshold { get; set; }

        public TimeDto FirstAlert { get; set; }
        public TimeDto SecondAlert { get; set; }
        public TimeDto ThirdAlert { get; set; }
        public int AirQualityIndex { get; set; }
    }
}
