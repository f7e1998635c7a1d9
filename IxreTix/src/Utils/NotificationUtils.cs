/*
 * Registers this device with the smog service for push alerts and keeps the stored alert settings.
 * A MessagingCenter message carrying a push token stores the token and triggers registration.
 * Saving settings validates them and registers with them; only on success are they persisted and
 * the page navigated back. Unless a station is passed in, registration reads the current station
 * through the delegate given to Initialize, so Initialize must run before token-triggered
 * registrations.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using Prism.Navigation;
using IxreTix.Extensions;
using IxreTix.Models;
using IxreTix.Resources;
using ObtaRen.Utils;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace IxreTix.Utils 
{
    public class NotificationUtils : INotificationUtils 
    {
        private readonly ISettingsService settingsService;
        private readonly ISmogService smogService;
        private readonly INavigationService navigationService;
        private readonly IProgressService progressService;
        private readonly IAnalyticsService analyticsService;
        private Func<StationAllData> GetStation { get; set; }
        /// <summary>
        /// Static so that a new instance can unsubscribe the previous one; only the latest instance
        /// receives token messages.
        /// </summary>
        private static object subscriber;

        public NotificationUtils(INavigationService navigationService, ISettingsService settingsService, 
                                 ISmogService smogService, IProgressService progressService, IAnalyticsService analyticsService) 
        {
            this.settingsService = settingsService;
            this.smogService = smogService;
            this.navigationService = navigationService;
            this.progressService = progressService;
            this.analyticsService = analyticsService;

            if(subscriber != null)
            {
                Logger.Info("Unsubscribed old reference");
                MessagingCenter.Unsubscribe<object, string>(subscriber, NotificationsKey.RegisteredForNotifications);
            }

            MessagingCenter.Subscribe<object, string>(this, NotificationsKey.RegisteredForNotifications, OnRegisteredToken);
            subscriber = this;
        }

        public void Initialize(Func<StationAllData> stationDataFunc)
        {
            // Replaces the station source; each later registration calls it again rather than
            // caching a station.
            GetStation = stationDataFunc;
        }

        public async Task<bool> RegisterDevice(NotificationSettings notificationSettings = null, StationAllData station = null) 
        {
            // Returns false up front, without contacting the service, when notifications are
            // disabled.
            if (!settingsService.GetSetting(SettingsKey.EnabledNotificationsKey, false)) 
            {
                Logger.Info("Notifications disabled");
                return false;
            }

            station = station ?? GetStation();
            var token = settingsService.GetSetting(SettingsKey.DeviceTokenKey, null as string);
            // Both a stored push token and a station id are required; if either is missing,
            // nothing is sent and false is returned.
            if (token == null || station?.StationId == null) 
            {
                Logger.Info("Token or stationId is null");
                return false;
            }

            // The index setting defaults to EU and is sent as its integer value.
            var airQualityIndex = settingsService.GetSetting(SettingsKey.AirQualityIndexKey, AirQualityIndex.EU);
            notificationSettings = notificationSettings ?? GetNotificationSettings();

            // A station with no current index is sent with LastAirQuality set to -1.
            var registered = await smogService.RegisterDevice(new DeviceEntry() 
            {
                OperationSystem = Device.RuntimePlatform,
                DeviceId = token,
                StationId = station.StationId,
                LastAirQuality = station.CurrentAirQualityIndex() ?? -1,
                AlertType = notificationSettings.AlertType,
                AirQualityTreshold = notificationSettings.AirQualityTreshold,
                FirstAlert = notificationSettings.FirstAlert.ToTimeDto(),
                SecondAlert = notificationSettings.SecondAlert.ToTimeDto(),
                ThirdAlert = notificationSettings.ThirdAlert.ToTimeDto(),
                AirQualityIndex = (int) airQualityIndex
            });

            Logger.Info($"Registered device with status = {registered}");

            // Checked again after the await: if notifications were switched off while the request
            // was in flight, the device is unregistered, yet the registration result is still
            // returned.
            if (!settingsService.GetSetting(SettingsKey.EnabledNotificationsKey, false)) 
            {
                Logger.Info("Notifications disabled - unregistering");
                await UnregisterDevice();
            }

            return registered;
        }

        public async Task<bool> UnregisterDevice() 
        {
            var token = settingsService.GetSetting(SettingsKey.DeviceTokenKey, null as string);
            return await smogService.UnregisterDevice(token);
        }

        public async Task SaveNotificationSettings(NotificationSettings notificationSettings) 
        {
            if (!ValidateSettings(notificationSettings)) 
            {
                return;
            }

            // The indicator is hidden right after the request, before either outcome is handled.
            progressService.ShowIndicator(Strings.Saving, true);
            var success = await RegisterDevice(notificationSettings);
            progressService.HideIndicator();

            if (success) 
            {
                // Settings are persisted only after the server has accepted them, so a failed save
                // keeps the previous settings.
                settingsService.SetSetting(SettingsKey.NotificationSettingsKey, notificationSettings);
                MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
                await navigationService.GoBackAsync(null, true, true);
                // Alert times that are not set are logged as empty strings.
                analyticsService.LogEvent(AnalyticsEvents.ChangedNotificationSettings, new System.Collections.Generic.Dictionary<string, string>() 
                {
                    {AnalyticsParameters.AlertType, notificationSettings.AlertType.ToString()},
                    {AnalyticsParameters.AirQualityTreshold, notificationSettings.AirQualityTreshold.ToString()},
                    {AnalyticsParameters.FirstAlert, notificationSettings.FirstAlert?.ToString() ?? ""},
                    {AnalyticsParameters.SecondAlert, notificationSettings.SecondAlert?.ToString() ?? ""},
                    {AnalyticsParameters.ThirdAlert, notificationSettings.ThirdAlert?.ToString() ?? ""},
                });
            } 
            else 
            {
                await Alerts.ShowError(Strings.CouldNotSaveSettings);
            }
        }

        public NotificationSettings GetNotificationSettings() 
        {
            // When nothing is stored, the defaults are three alerts a day at threshold 2, with
            // alerts at 07:00 and 16:00 of the current day and no third alert.
            return settingsService.GetSetting(SettingsKey.NotificationSettingsKey, new NotificationSettings() 
            {
                AlertType = AlertType.ThreeTimesADay,
                AirQualityTreshold = 2,
                FirstAlert = DateTime.Today.AddHours(7),
                SecondAlert = DateTime.Today.AddHours(16)
            });
        }

        /// <summary>
        /// Empty tokens are logged and ignored; a valid token replaces the stored one and
        /// re-registers with the current station and the stored settings.
        /// </summary>
        private async void OnRegisteredToken(object sender, string token) 
        {
            if(string.IsNullOrEmpty(token))
            {
                Logger.Error("Push token is null");
                return;
            }

            settingsService.SetSetting(SettingsKey.DeviceTokenKey, token);
            await RegisterDevice();
        }

        private bool ValidateSettings(NotificationSettings settings) 
        {
            // Only the ThreeTimesADay alert type uses alert times, so the other types skip the checks.
            if (settings.AlertType != AlertType.ThreeTimesADay) 
            {
                return true;
            }

            // At least one of the three times must be set.
            var alerts = new[] {settings.FirstAlert, settings.SecondAlert, settings.ThirdAlert};
            if (alerts.All(x => x == null)) 
            {
                Alerts.ShowWarning(Strings.SetAtLeastOneAlert);
                return false;
            }

            // check if there are no two alerts with the same time
            var existingAlerts = alerts.Where(x => x != null).ToList();
            // Only the clock time counts: a saved alert may carry an earlier day's date.
            if (existingAlerts.Count != existingAlerts.Select(x => x.Value.TimeOfDay).Distinct().Count()) 
            {
                Alerts.ShowWarning(Strings.TwoAlertsCantBeSame);
                return false;
            }

            return true;
        }
    }
}
