/*
 * Holds string constants for notification keys; each value comes from nameof, so it equals the
 * constant's own name, and renaming a constant changes the string it carries.
 */
namespace IxreTix
{
    public static class NotificationsKey
    {
        public const string NotificationsUpdated = nameof(NotificationsUpdated);
        public const string OnActivated = nameof(OnActivated);
        public const string OnDestroyed = nameof(OnDestroyed);
        public const string StationDataUpdated = nameof(StationDataUpdated);
        public const string WidgetUpdated = nameof(WidgetUpdated);
        public const string RegisteredForNotifications = nameof(RegisteredForNotifications);
        public const string GpsDetectionUpdated = nameof(GpsDetectionUpdated);
        /// <summary>
        /// These two values match the literal strings of SettingsKey.IsDarkWidgetKey and
        /// HasDarkValuesOnWidgetKey, so the same text appears in both classes.
        /// </summary>
        public const string IsDarkWidget = nameof(IsDarkWidget);
        public const string HasDarkValuesOnWidget = nameof(HasDarkValuesOnWidget);
        public const string AirQualityIndexUpdated = nameof(AirQualityIndexUpdated);
        public const string WhiteStatusBar = nameof(WhiteStatusBar);
        public const string BlackStatusBar = nameof(BlackStatusBar);
        public const string RefreshStation = nameof(RefreshStation);
    }
}
