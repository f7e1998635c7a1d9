/*
 * Manages push notification registration and settings. Initialize takes a callback that returns
 * station data when asked. Both RegisterDevice arguments are optional and default to null.
 */
using System;
using System.Threading.Tasks;
using Common.Models;

namespace Common
{
    public interface INotificationUtils
    {
        void Initialize(Func<StationAllData> stationDataFunc);
        Task<bool> RegisterDevice(NotificationSettings notificationSettings = null, StationAllData station = null);
        Task<bool> UnregisterDevice();
        Task SaveNotificationSettings(NotificationSettings notificationSettings);
        NotificationSettings GetNotificationSettings();
    }
}
