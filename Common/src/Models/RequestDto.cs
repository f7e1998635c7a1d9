/*
 * Describes one request: an Action string plus data, station id, file name and DeviceEntry.
 */
namespace Common.Models
{
    public class RequestDto
    {
        public string Action { get; set; }
        public string Data { get; set; }
        public string StationId { get; set; }
        public string FileName { get; set; }
        public DeviceEntry DeviceEntry { get; set; }
    }
}
