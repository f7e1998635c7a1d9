/*
 * Defines the names of analytics events and parameters as string constants, and the interface that
 * sends them. Logger.Error reports failures here. With an exception it sends AnalyticsEvents.Error
 * with Type, Message and ExceptionMessage. Without one it sends Message alone through the
 * three-argument LogEvent. Event ids are plain strings, so the interface accepts any id, not only
 * these constants.
 */
using System.Collections.Generic;

namespace ObtaRen.Utils
{
    /// <summary>
    /// The constant's value, not the member's name, is what gets sent. Renaming a member changes
    /// nothing at the receiver, but editing a value makes the same action arrive under a new name.
    /// Names and values do not always match: SwitchStateRestoreFallback2Failed sends
    /// "switch_state_fallback2failed".
    /// </summary>
    public static class AnalyticsEvents
    {
        public const string ApplicationLaunched = "application_launched";
        public const string ApplicationTerminated = "application_terminated";
        public const string ApplicationBackground = "application_background";
        public const string ApplicationForeground = "application_foreground";
        public const string SelectedStation = "selected_station";
        public const string RefreshTapped = "refresh_tapped";
        public const string NotificationsEnabled = "notifications_enabled";
        public const string NotificationsDisabled = "notifications_disabled";
        public const string WidgetEnabled = "widget_enabled";
        public const string WidgetDisabled = "widget_disabled";
        public const string ChangedNotificationSettings = "changed_notification_settings";
        /// <summary>
        /// Both Logger.Error overloads send this event, under the value "app_error" rather than
        /// "error".
        /// </summary>
        public const string Error = "app_error";
        public const string InAppPurchase = "in_app_purchase";
        public const string ProjectWebsiteClicked = "project_website_clicked";
        public const string ReportIssueClicked = "report_issue_clicked";
        public const string ContactUsClicked = "contact_us_clicked";
        public const string RateClicked = "rate_clicked";
        public const string RateDisplayed = "rate_displayed";
        public const string SetGpsDetection = "set_gps_detection";
        public const string GpsStationDetectionError = "gps_station_detection_error";
        public const string ChangedChartSensor = "changed_chart_sensor";
        public const string PurchaseRestoredAfterFail = "purchase_restored_after_fail";
        public const string PurchaseAlreadyOwned = "purchase_already_owned";
        public const string PurchaseFailed = "purchase_failed";
        public const string SwitchStateRestoreFailed = "switch_state_restore_failed";
        public const string SwitchStateRestoreFallbackFailed = "switch_state_fallback_failed";
        public const string SwitchStateRestoreFallback2Failed = "switch_state_fallback2failed";
        public const string DarkWidgetEnabled = "dark_widget_enabled";
        public const string DarkWidgetDisabled = "dark_widget_disabled";
        public const string DarkWidgetValuesEnabled = "dark_widget_values_enabled";
        public const string DarkWidgetValuesDisabled = "dark_widget_values_disabled";
        public const string SelectedStationFromMap = "selected_station_from_map";
        public const string ClickedToSeeSmogOnPolishMap = "see_smog_on_polish_map";
        public const string ClickedToSeeStationsOnMap = "clicked_to_see_stations_on_map";
        public const string ClickedShowRanking = "clicked_show_ranking";
        public const string ChangedAirQualityIndex = "changed_air_quality_index";
        public const string AirQualityOpened = "air_quality_opened";
        public const string AirQualityIndexesOpenedFromInfo = "aqi_opened_info";
        public const string NormsOpenedFromInfo = "norms_opened_info";
        public const string AirQualityIndexesOpenedFromSettings = "aqi_opened_settings";
        public const string NormsOpenedFromSettings = "norms_opened_settings";
        public const string NormsOpenedFromMain = "norms_opened_main";
        /// <summary>
        /// The values from here through NewVersionAlertDisplayed carry a "v4_" prefix that the
        /// member names lack, so searching by sent name needs the prefix.
        /// </summary>
        public const string LoveIt = "v4_love_it";
        public const string LikeIt = "v4_like_it";
        public const string DontLikeIt = "v4_dont_like_it";
        public const string SkipWhatsNew = "v4_skipped_whats_new";
        public const string NewVersionAlertDisplayed = "v4_new_version_alert_displayed";
        public const string MeasuredFetchingTime = "measured_fetching_time";
        public const string SubscriptionPageDisplayed = "subscription_page_displayed";
        public const string RestoreSubscription = "restore_subscription";
        public const string PurchaseSubscription = "purchase_subscription";
        public const string CancelPurchaseSubscription = "cancel_purchase_subscription";
        public const string AppCrashed = "app_crashed";
        public const string FailedToCheckReceipt = "failed_to_check_receipt";
        public const string MissingReceipt = "missing_receipt";
    }

    /// <summary>
    /// These keys are sent exactly as written, so casing matters: the first five are capitalized
    /// words, while the rest are lower-case snake_case.
    /// </summary>
    public static class AnalyticsParameters
    {
        public const string Value = "value";
        public const string Screen = "Screen";
        /// <summary>
        /// Logger.Error fills this with the caller's message text, in both the exception and
        /// message-only overloads.
        /// </summary>
        public const string Message = "Message";
        /// <summary>
        /// Logger fills this from ex.GetType().Name, the short type name without namespace, e.g.
        /// "InvalidOperationException".
        /// </summary>
        public const string Type = "Type";
        public const string ExceptionMessage = "ExceptionMessage";

        public const string AlertType = "alert_type";
        public const string AirQualityTreshold = "air_quality_treshold";
        public const string FirstAlert = "first_alert";
        public const string SecondAlert = "second_alert";
        public const string ThirdAlert = "third_alert";
        public const string Product = "product";
        public const string Sensor = "sensor";
    }

    /// <summary>
    /// Logger keeps an implementation in a static field and calls it through a null-conditional.
    /// While the field is unset, errors are still logged but nothing is sent here.
    /// </summary>
    public interface IAnalyticsService
    {
        void LogNavigation(string screenName);
        void LogEvent(string eventId);
        /// <summary>
        /// This is a one-parameter shortcut. Logger's message-only Error calls it with
        /// AnalyticsParameters.Message.
        /// </summary>
        void LogEvent(string eventId, string paramName, string value);
        /// <summary>
        /// Logger builds a new dictionary for each call, so an implementation receives a map no
        /// other caller shares.
        /// </summary>
        void LogEvent(string eventId, IDictionary<string, string> parameters);
    }
}
