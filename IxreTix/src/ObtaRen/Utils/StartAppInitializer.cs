/*
 * Shows the start-up dialogs after a delay: an update prompt when the version service reports a
 * newer build, then either a one-time what's-new page or a periodic rate-app request. The checks
 * share state only through settingsService keys. These are a per-version "shown" flag, the last
 * rate reminder time, and the new-version alert flag. A missing reminder time marks a first run.
 */
namespace ObtaRen.Utils
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using Common;
    using Common.Models;
    using Prism.Navigation;
    using IxreTix;
    using IxreTix.Resources;
    using Xamarin.Forms;

    public class StartAppInitializer
    {
        /// <summary>
        /// Used both to write and to parse the stored reminder time. If the two differ, ParseExact
        /// throws and the rate check only logs an error.
        /// </summary>
        private const string DbDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly ISettingsService settingsService;
        private readonly ISmogService smogService;
        private readonly IStoreService storeService;

        public StartAppInitializer(ISettingsService settingsService, ISmogService smogService,
            IStoreService storeService)
        {
            this.smogService = smogService;
            this.settingsService = settingsService;
            this.storeService = storeService;
        }

        /// <summary>
        /// ShowRateAppIfNeeded is not awaited, so "finished" can be logged while the rating dialog
        /// is still open.
        /// </summary>
        public async void PerformInitialization()
        {
            Logger.Info("Initializing...");

            // Waits six seconds before anything is checked, then runs the version check to
            // completion so no dialogs overlap; a start showing what's new skips the rate prompt.
            await Task.Delay(6000);
            await CheckVersion();
            if (!ShowWhatsNewIfNeeded())
                ShowRateAppIfNeeded();

            Logger.Info("Initialization finished");
        }

        private async Task CheckVersion()
        {
            try
            {
                var version = await this.smogService.CheckVersion();
                if (version == null)
                    return;

                // Reads the iOS fields on iOS and the Android fields on every other platform.
                var onlineVersion = Device.RuntimePlatform == Device.iOS ? version?.IOS : version?.Android;
                var onlineVersionBuild = Device.RuntimePlatform == Device.iOS ? version?.IOSBuild : version?.AndroidBuild;

                Logger.Info($"Checking version. Current = {App.Version}({App.BuildNumber}), Latest = {onlineVersion}({onlineVersionBuild})");

                // Prompts only when the online version string is present, differs from the running
                // one, has a higher build number, and has not been prompted before.
                if (!string.IsNullOrWhiteSpace(onlineVersion) && onlineVersion != App.Version
                    && onlineVersionBuild > App.BuildNumber
                    && !settingsService.GetSetting($"displayed_new_version_{onlineVersion}", false))
                {
                    Logger.Info($"Displaying new version alert for {onlineVersion}");

                    // The flag is set before the dialog, so each online version is offered at most
                    // once, whatever the user answers.
                    settingsService.SetSetting($"displayed_new_version_{onlineVersion}", true);

                    if (await Alerts.ShowAlert(Strings.Update, Strings.UpdateInfo, Strings.UpdateButton, Strings.SkipUpdateButton))
                        storeService.OpenAppPage();
                }
                else
                {
                    Logger.Info("There is no application update available");
                }
            }
            catch
            {
                // insufficient internet access
            }
        }

        private async void ShowRateAppIfNeeded()
        {
            try
            {
                if (settingsService.GetSetting(SettingsKey.RatedAppKey, "no") == "yes")
                {
                    Logger.Info("App is already rated");
                    return;
                }

                // With no stored time the default is now, so days is about 0 and the first start
                // only records the time. The prompt first appears 10 or more days later.
                var lastReminder = settingsService.GetSetting(SettingsKey.LastReminderKey, DateTime.Now.ToString(DbDateTimeFormat, CultureInfo.InvariantCulture));
                var lastReminderTime = DateTime.ParseExact(lastReminder, DbDateTimeFormat, CultureInfo.InvariantCulture);
                var days = (DateTime.Now - lastReminderTime).TotalDays;

                if (days < 10)
                {
                    settingsService.SetSetting(SettingsKey.LastReminderKey, lastReminder);
                    Logger.Info($"Days since last rate app reminder = {days:F2}");
                    return;
                }

                // The time is stored before asking, so the next prompt waits another 10 days
                // whether the user rates or not.
                var datetime = DateTime.Now.ToString(DbDateTimeFormat, CultureInfo.InvariantCulture);
                settingsService.SetSetting(SettingsKey.LastReminderKey, datetime);

                await AskToRateApp();
            }
            catch (Exception ex)
            {
                Logger.Error("Error while trying to display rate app dialog", ex, true);
            }
        }

        private bool ShowWhatsNewIfNeeded()
        {
            try
            {
                // first run
                if (settingsService.GetSetting(SettingsKey.LastReminderKey, "") == "")
                {
                    Logger.Info("First run - skipping whats new");
                    // "skip" is never cleared here, so an install first seen by this check never
                    // gets the what's-new page.
                    settingsService.SetSetting(SettingsKey.NewVersionAlert, "skip");
                    return false;
                }

                if (settingsService.GetSetting(SettingsKey.NewVersionAlert, "no") == "skip")
                {
                    Logger.Info("New version alert skipped - never displayed");
                    return false;
                }

                if (settingsService.GetSetting(SettingsKey.NewVersionAlert, "no") == "yes")
                {
                    Logger.Info("New version alert was displayed in the past");
                    return false;
                }

                // Reached only when a reminder time exists but the alert flag is neither "skip"
                // nor "yes". Writing "yes" first limits the page to one showing.
                settingsService.SetSetting(SettingsKey.NewVersionAlert, "yes");
                Logger.AnalyticsService.LogEvent(AnalyticsEvents.NewVersionAlertDisplayed);
                Logger.Info("Displayed new version alert");

                // If no App navigation is available, nothing is shown but true is still returned,
                // so the rate prompt is skipped for this start.
                var navigation = (Application.Current as App)?.Navigation;
                if (navigation != null)
                    navigation.NavigateAsync("WhatsNewPage", useModalNavigation: true, animated: true);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while trying to display new widgets dialog", ex, true);
                return false;
            }
        }

        /// <summary>
        /// Declining only logs. Accepting opens the review page through a store service resolved
        /// from DependencyService, and does nothing if none is registered.
        /// </summary>
        private async Task AskToRateApp()
        {
            Logger.Info("Asking to rate the application");
            var rate = await Alerts.ShowAlert(Strings.Support, Strings.IHopeYouEnjoyThisApplication, Strings.Rate, Strings.RemindLater);
            Logger.AnalyticsService.LogEvent(AnalyticsEvents.RateDisplayed);

            if (!rate)
            {
                Logger.Info("User canceled rating");
                return;
            }

            Logger.AnalyticsService.LogEvent(AnalyticsEvents.RateClicked);
            DependencyService.Get<IStoreService>()?.OpenReviewPage();
        }
    }
}
