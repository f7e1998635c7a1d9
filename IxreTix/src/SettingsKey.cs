/*
 * Holds literal strings used as settings keys; unlike NotificationsKey, they are written out, so a
 * constant's name and its string can differ.
 */
namespace IxreTix
{
    public static class SettingsKey
    {
        /// <summary>
        /// The stored key is "TempData", not the constant's name.
        /// </summary>
        public const string WidgetKey = "TempData";
        public const string EnabledNotificationsKey = "EnabledNotifications";
        public const string StationDataKey = "StationData";
        public const string GpsKey = "GpsStationDetection";
        public const string IsDarkWidgetKey = "IsDarkWidget";
        public const string HasDarkValuesOnWidgetKey = "HasDarkValuesOnWidget";
        public const string AirQualityIndexKey = "AirQualityIndex";
        public const string DeviceTokenKey = "DeviceToken";
        public const string NotificationSettingsKey = "NotificationSettings";
        public const string LastReminderKey = "LastReminder";
        public const string RatedAppKey = "RatedApp";
        public const string RankingFromBest = "RankingFromBest";
        public const string CountryRankingFromBest = "CountryRankingFromBest";
        /// <summary>
        /// The key text carries a version suffix, so a different suffix makes a separate key and
        /// leaves values under the old one unread.
        /// </summary>
        public const string NewVersionAlert = "NewVersionAlert_v4.0";
    }
}
