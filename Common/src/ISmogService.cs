/*
 * Defines the remote calls: version check, log upload, station list, full station data, closest
 * station, device registration and removal, and receipt validation flagged by platform.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Models;

namespace Common
{
    public interface ISmogService
    {
        Task<VersionDto> CheckVersion();
        Task<bool> SendLogs(string fileName, string logs);
        Task<List<Station>> GetStations();
        Task<StationAllData> GetAllData(Station station);
        Task<Station> GetClosestStation();
        Task<bool> RegisterDevice(DeviceEntry deviceEntry);
        Task<bool> UnregisterDevice(string deviceId);
        Task<bool> ValidateReceipt(string receipt, string token, bool isAndroid);
    }
}
