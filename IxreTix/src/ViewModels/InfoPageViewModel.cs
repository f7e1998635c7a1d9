/*
 * Backs the info and settings page. It exposes bindable commands that open web pages, compose
 * support mail, rate the app, restore the premium purchase and open modal info pages. It also
 * holds two widget settings and the air quality index setting. The constructor wires every command
 * to a private handler. OnNavigatingTo loads the purchase state and the three settings and only
 * then arms the tracking flags. After that, the OnPropertyChanged override saves and broadcasts
 * each setting change, while CanNavigateCmd gates the three navigation commands until the page is
 * shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Common;
using Common.Models;
using Prism.Commands;
using Prism.Navigation;
using IxreTix.Models;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class InfoPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed recipient that ShowMailForm passes to the mail form for both issue reports and
        /// feedback.
        /// </summary>
        private const string Recipient = "info@airquality-app.example";
        private readonly IStoreService storeService;
        private readonly IMailFormService mailFormService;
        private readonly IFileSystem fileSystem;
        private readonly IInAppPurchaseService inAppPurchaseService;
        private readonly IProgressService progressService;
        private readonly ISettingsService settingsService;
        private readonly INotificationUtils notificationUtils;
        private readonly IConnectivityService connectivityService;
        private readonly IPickerService pickerService;
        private readonly ISmogService smogService;
        /// <summary>
        /// Guard flags read by the OnPropertyChanged override. While a flag is false, a change to
        /// its property is only raised to the view, not saved, broadcast or logged. They start
        /// false so the values loaded in OnNavigatingTo are not written back to settings.
        /// </summary>
        private bool trackDarkWidgetChanges;
        private bool trackHasDarkValuesOnWidget;
        private bool trackSelectedAirQualityIndex;
        #region --- Properties ---
        /// <summary>
        /// Every command property follows this pattern: the setter ignores an equal value and
        /// raises a change only on a real replacement. Each command is assigned once, in the
        /// constructor.
        /// </summary>
        private DelegateCommand _airQualityNormsCommand;
        public DelegateCommand AirQualityNormsCommand
        {
            get { return _airQualityNormsCommand; }
            set
            {
                if (Equals(_airQualityNormsCommand, value))
                    return;

                _airQualityNormsCommand = value;
                OnPropertyChanged(nameof(AirQualityNormsCommand));
            }
        }

        private DelegateCommand _thirdPartyLibrariesCommand;
        public DelegateCommand ThirdPartyLibrariesCommand
        {
            get { return _thirdPartyLibrariesCommand; }
            set
            {
                if (Equals(_thirdPartyLibrariesCommand, value))
                    return;

                _thirdPartyLibrariesCommand = value;
                OnPropertyChanged(nameof(ThirdPartyLibrariesCommand));
            }
        }


        private DelegateCommand _airQualityIndexCommand;
        public DelegateCommand AirQualityIndexCommand
        {
            get { return _airQualityIndexCommand; }
            set
            {
                if (Equals(_airQualityIndexCommand, value))
                    return;

                _airQualityIndexCommand = value;
                OnPropertyChanged(nameof(AirQualityIndexCommand));
            }
        }

        /// <summary>
        /// The SafeDelegateCommand instances get no can-execute condition in the constructor, so
        /// they stay usable while CanNavigateCmd is false.
        /// </summary>
        private SafeDelegateCommand _selectIndexCommand;

        public SafeDelegateCommand SelectIndexCommand
        {
            get { return _selectIndexCommand; }
            set
            {
                if (Equals(_selectIndexCommand, value))
                    return;

                _selectIndexCommand = value;
                OnPropertyChanged(nameof(SelectIndexCommand));
            }
        }

        private SafeDelegateCommand _openWebsiteCommand;
        public SafeDelegateCommand OpenWebsiteCommand
        {
            get { return _openWebsiteCommand; }
            set
            {
                if (Equals(_openWebsiteCommand, value))
                    return;

                _openWebsiteCommand = value;
                OnPropertyChanged(nameof(OpenWebsiteCommand));
            }
        }

        private SafeDelegateCommand _sourceDataCommand;
        public SafeDelegateCommand SourceDataCommand
        {
            get { return _sourceDataCommand; }
            set
            {
                if (Equals(_sourceDataCommand, value))
                    return;

                _sourceDataCommand = value;
                OnPropertyChanged(nameof(SourceDataCommand));
            }
        }

        private SafeDelegateCommand _reportIssueCommand;
        public SafeDelegateCommand ReportIssueCommand
        {
            get { return _reportIssueCommand; }
            set
            {
                if (Equals(_reportIssueCommand, value))
                    return;

                _reportIssueCommand = value;
                OnPropertyChanged(nameof(ReportIssueCommand));
            }
        }

        private SafeDelegateCommand _sendFeedbackCommand;
        public SafeDelegateCommand SendFeedbackCommand
        {
            get { return _sendFeedbackCommand; }
            set
            {
                if (Equals(_sendFeedbackCommand, value))
                    return;

                _sendFeedbackCommand = value;
                OnPropertyChanged(nameof(SendFeedbackCommand));
            }
        }

        private SafeDelegateCommand _rateApplicationCommand;
        public SafeDelegateCommand RateApplicationCommand
        {
            get { return _rateApplicationCommand; }
            set
            {
                if (Equals(_rateApplicationCommand, value))
                    return;

                _rateApplicationCommand = value;
                OnPropertyChanged(nameof(RateApplicationCommand));
            }
        }

        private SafeDelegateCommand _privacyPolicyCommand;
        public SafeDelegateCommand PrivacyPolicyCommand
        {
            get { return _privacyPolicyCommand; }
            set
            {
                if (Equals(_privacyPolicyCommand, value))
                    return;

                _privacyPolicyCommand = value;
                OnPropertyChanged(nameof(PrivacyPolicyCommand));
            }
        }

        private SafeDelegateCommand _termsOfUseCommand;
        public SafeDelegateCommand TermsOfUseCommand
        {
            get { return _termsOfUseCommand; }
            set
            {
                if (Equals(_termsOfUseCommand, value))
                    return;

                _termsOfUseCommand = value;
                OnPropertyChanged(nameof(TermsOfUseCommand));
            }
        }

        private SafeDelegateCommand _restorePurchasesCommand;
        public SafeDelegateCommand RestorePurchasesCommand
        {
            get { return _restorePurchasesCommand; }
            set
            {
                if (Equals(_restorePurchasesCommand, value))
                    return;

                _restorePurchasesCommand = value;
                OnPropertyChanged(nameof(RestorePurchasesCommand));
            }
        }

        private SafeDelegateCommand _backCommand;
        public SafeDelegateCommand BackCommand
        {
            get { return _backCommand; }
            set
            {
                if (Equals(_backCommand, value))
                    return;

                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        /// <summary>
        /// Mirrors the IsDarkWidgetKey setting. Once trackDarkWidgetChanges is set, each real
        /// change here leads to SetDarkWidget saving and broadcasting the new value.
        /// </summary>
        private bool _isDarkWidget;
        public bool IsDarkWidget
        {
            get { return _isDarkWidget; }
            set
            {
                if (_isDarkWidget == value)
                    return;

                _isDarkWidget = value;
                OnPropertyChanged(nameof(IsDarkWidget));
            }
        }

        /// <summary>
        /// Mirrors the HasDarkValuesOnWidgetKey setting. Once armed, a change is handled by
        /// SetHasDarkValuesOnWidget the same way the dark widget flag is.
        /// </summary>
        private bool _hasDarkValuesOnWidget;
        public bool HasDarkValuesOnWidget
        {
            get { return _hasDarkValuesOnWidget; }
            set
            {
                if (_hasDarkValuesOnWidget == value)
                    return;

                _hasDarkValuesOnWidget = value;
                OnPropertyChanged(nameof(HasDarkValuesOnWidget));
            }
        }

        /// <summary>
        /// Changing this, once tracking is armed, runs SetSelectedAirQualityIndex. Without a
        /// connection that method sets the property back to the stored value, so a picked value may
        /// not stick.
        /// </summary>
        private AirQualityIndex _selectedAirQualityIndex;
        public AirQualityIndex SelectedAirQualityIndex
        {
            get { return _selectedAirQualityIndex; }
            set
            {
                if (_selectedAirQualityIndex == value)
                    return;

                _selectedAirQualityIndex = value;
                OnPropertyChanged(nameof(SelectedAirQualityIndex));
            }
        }

        /// <summary>
        /// Display text for the selected index. The SelectedAirQualityIndex setter does not update
        /// it; OnNavigatingTo and SetSelectedAirQualityIndex keep the two in step.
        /// </summary>
        private string _selectedAirQualityIndexName;
        public string SelectedAirQualityIndexName
        {
            get { return _selectedAirQualityIndexName; }
            set
            {
                // Ordinal comparison, so only an exact character match counts as unchanged.
                if (string.Equals(_selectedAirQualityIndexName, value, StringComparison.Ordinal))
                    return;

                _selectedAirQualityIndexName = value;
                OnPropertyChanged(nameof(SelectedAirQualityIndexName));
            }
        }

        /// <summary>
        /// Starts as the not-bought text from the constructor. OnNavigatingTo and
        /// OnRestorePurchases replace it from the purchase service's answer.
        /// </summary>
        private string _purchaseLabel;
        public string PurchaseLabel
        {
            get { return _purchaseLabel; }
            set
            {
                if (string.Equals(_purchaseLabel, value, StringComparison.Ordinal))
                    return;

                _purchaseLabel = value;
                OnPropertyChanged(nameof(PurchaseLabel));
            }
        }

        private bool _canNavigateCmd = true;
        public bool CanNavigateCmd
        {
            // On iOS the getter is always true, so the three navigation commands never disable
            // there. On other platforms it reflects the field. The setter still raises a change on
            // every platform, which makes ObservesCanExecute query the getter again.
            get { return Device.RuntimePlatform == Device.iOS || _canNavigateCmd; }
            set
            {
                if (_canNavigateCmd == value)
                    return;

                _canNavigateCmd = value;
                OnPropertyChanged(nameof(CanNavigateCmd));
            }
        }
        #endregion

        /// <summary>
        /// Stores the services and creates all commands. The three DelegateCommand instances
        /// observe CanNavigateCmd; the rest run their handler directly.
        /// </summary>
        public InfoPageViewModel(INavigationService navigationService,
                                 IStoreService storeService,
                                 IMailFormService mailFormService,
                                 IFileSystem fileSystem,
                                 IInAppPurchaseService inAppPurchaseService,
                                 IProgressService progressService,
                                 ISettingsService settingsService,
                                 INotificationUtils notificationUtils,
                                 IConnectivityService connectivityService,
                                 IPickerService pickerService,
                                 ISmogService smogService)
            : base(navigationService)
        {
            this.storeService = storeService;
            this.mailFormService = mailFormService;
            this.fileSystem = fileSystem;
            this.inAppPurchaseService = inAppPurchaseService;
            this.progressService = progressService;
            this.settingsService = settingsService;
            this.notificationUtils = notificationUtils;
            this.connectivityService = connectivityService;
            this.pickerService = pickerService;
            this.smogService = smogService;
            // Initial label until OnNavigatingTo asks the purchase service for the real state.
            PurchaseLabel = Strings.NotBoughtDesc;
            // ObservesCanExecute makes CanExecute return CanNavigateCmd and re-evaluate whenever
            // that property raises a change.
            ThirdPartyLibrariesCommand = new DelegateCommand(OnThirdPartyLibraries).ObservesCanExecute(() => CanNavigateCmd);
            AirQualityNormsCommand = new DelegateCommand(OnAirQualityNorms).ObservesCanExecute(() => CanNavigateCmd);
            AirQualityIndexCommand = new DelegateCommand(OnAirQualityIndex).ObservesCanExecute(() => CanNavigateCmd);
            OpenWebsiteCommand = new SafeDelegateCommand(OnOpenWebsite);
            SourceDataCommand = new SafeDelegateCommand(OnSourceDataCommand);
            ReportIssueCommand = new SafeDelegateCommand(OnReportIssue);
            SendFeedbackCommand = new SafeDelegateCommand(OnSendFeedback);
            RateApplicationCommand = new SafeDelegateCommand(OnRateApplication);
            PrivacyPolicyCommand = new SafeDelegateCommand(OnPrivacyPolicy);
            TermsOfUseCommand = new SafeDelegateCommand(OnTermsOfUse);
            RestorePurchasesCommand = new SafeDelegateCommand(OnRestorePurchases);
            BackCommand = new SafeDelegateCommand(OnGoBack);
            SelectIndexCommand = new SafeDelegateCommand(OnSelectIndexCommand);
        }

        #region --- Overrides ---
        /// <summary>
        /// Runs each time the page is about to appear. The setting loads happen before their
        /// tracking flags are set, so assigning the stored values does not save them again or send
        /// messages.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Asks for a white status bar while this page is shown; OnGoBack sends the black
            // variant when leaving.
            MessagingCenter.Send<object>(this, NotificationsKey.WhiteStatusBar);

            var purchased = inAppPurchaseService.IsPurchased(InAppProductId.PremiumPackage);
            PurchaseLabel = purchased ? Strings.BoughtDesc : Strings.NotBoughtDesc;

            // Missing setting defaults to true, so a dark widget is assumed until the user turns
            // it off.
            IsDarkWidget = settingsService.GetSetting(SettingsKey.IsDarkWidgetKey, true);
            trackDarkWidgetChanges = true;

            // Missing setting defaults to false here, unlike the dark widget flag above.
            HasDarkValuesOnWidget = settingsService.GetSetting(SettingsKey.HasDarkValuesOnWidgetKey, false);
            trackHasDarkValuesOnWidget = true;

            // Missing setting falls back to the EU index. The name is filled before the flag is
            // armed, so it matches the loaded value without any broadcast.
            SelectedAirQualityIndex = settingsService.GetSetting(SettingsKey.AirQualityIndexKey, AirQualityIndex.EU);
            SelectedAirQualityIndexName = AirQualityIndexToText(SelectedAirQualityIndex);
            trackSelectedAirQualityIndex = true;
        }

        /// <summary>
        /// Re-enables the navigation commands when this page becomes visible again, for example
        /// after a modal page opened by one of them is closed.
        /// </summary>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            CanNavigateCmd = true;
        }

        /// <summary>
        /// Reacts to change notifications only for the three tracked settings and only after
        /// OnNavigatingTo has set their flags. Other properties just pass through to the base.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(IsDarkWidget) && trackDarkWidgetChanges)
            {
                SetDarkWidget();
            }

            if (args.PropertyName == nameof(HasDarkValuesOnWidget) && trackHasDarkValuesOnWidget)
            {
                SetHasDarkValuesOnWidget();
            }

            if (args.PropertyName == nameof(SelectedAirQualityIndex) && trackSelectedAirQualityIndex)
            {
                SetSelectedAirQualityIndex();
            }
        }
        #endregion

        /// <summary>
        /// Restores the black status bar before the modal pop; GoBackAsync is not awaited.
        /// </summary>
        private void OnGoBack()
        {
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
            navigationService.GoBackAsync(useModalNavigation: true);
        }

        private void OnOpenWebsite()
        {
            analyticsService.LogEvent(AnalyticsEvents.ProjectWebsiteClicked);
            Device.OpenUri(new Uri("https://www.airquality-app.example"));
        }

        private void OnSourceDataCommand()
        {
            Device.OpenUri(new Uri("https://openaq.org"));
        }

        /// <summary>
        /// Optionally uploads the log file before opening the mail form. If the user picks Attach,
        /// the logs are sent under a generated file name. On success, the id and check value go
        /// into the mail subject so the message can be matched to the upload. The mail form opens
        /// whether or not logs were attached or sent.
        /// </summary>
        private async void OnReportIssue()
        {
            analyticsService.LogEvent(AnalyticsEvents.ReportIssueClicked);

            // Stays empty when the user skips, the upload returns false or an exception is thrown,
            // so the subject then starts with the error tag.
            var prefix = "";

            if (await Alerts.ShowAlert(Strings.Submission, Strings.WouldYouLikeToIncludeLogs, Strings.Attach, Strings.Skip))
            {
                progressService.ShowIndicator(Strings.Uploading, true);

                try
                {
                    var buffer = fileSystem.ReadFromFile(Logger.LogsFilePath);
                    var logs = Encoding.UTF8.GetString(buffer);
                    // Random id between 1000 and 4,999,999. The lower bound is inclusive and the
                    // upper is exclusive.
                    var randomId = new Random().Next(1000, 5_000_000);
                    // Check value is the sum of the character codes of the id's digits. For
                    // example, id 1234 gives 49+50+51+52 = 202.
                    var crc = randomId.ToString().Sum(x => x);
                    // File name is the local timestamp, the id and the check value. For id 1234 at
                    // 14:05:09 on a given day, it ends in "140509_1234_202".
                    var fileName = $"{DateTime.Now:yyyyMMddHHmmss}_{randomId}_{crc}";

                    // Only a true result from SendLogs sets the prefix, for example "[1234.202] ".
                    if (await smogService.SendLogs(fileName, logs))
                        prefix = $"[{randomId}.{crc}] ";
                    else
                        await Alerts.ShowError(Strings.CouldNotSendLogs);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to send logs", ex, true);
                    progressService.HideIndicator();
                    await Alerts.ShowError(Strings.CouldNotSendLogs);
                }

                progressService.HideIndicator();
            }

            // Body holds just a heading for the user to write under. The subject joins the
            // optional prefix, the error tag and the app name.
            var body = $"{Strings.ErrorDescription}:\n";
            var subject = $"{prefix}[{Strings.Error}] {Strings.AppName}";
            ShowMailForm(subject, body);
        }

        private void OnSendFeedback()
        {
            analyticsService.LogEvent(AnalyticsEvents.ContactUsClicked);
            // Feedback body starts with the app specification between dashed separator lines, with
            // blank lines after it for the user's text.
            var body = "---------------------\n" + App.AppSpecification + "\n---------------------\n\n";
            var subject = $"[{Strings.Feedback}] {Strings.AppName}";
            ShowMailForm(subject, body);
        }

        private void OnRateApplication()
        {
            analyticsService.LogEvent(AnalyticsEvents.RateClicked);
            storeService.OpenReviewPage();
        }

        /// <summary>
        /// Disables the navigation commands before awaiting the modal push; OnNavigatedTo turns
        /// them back on when this page reappears.
        /// </summary>
        private async void OnThirdPartyLibraries()
        {
            CanNavigateCmd = false;
            await navigationService.NavigateAsync("ThirdPartyLibrariesPage", useModalNavigation: true);
        }

        /// <summary>
        /// Opens the platform mail form to Recipient. NotSupportedException means no mail client is
        /// available and gives a warning. Any other exception is logged and shown with its message.
        /// Being async void, failures in the awaited alerts are not returned to callers.
        /// </summary>
        private async void ShowMailForm(string subject, string body, AttachmentData attachment = null)
        {
            try
            {
                mailFormService.ShowMailForm(Recipient, subject, body, attachment);
            }
            catch (NotSupportedException)
            {
                Logger.Error("Sending mails is not supported");
                await Alerts.ShowWarning(Strings.CouldNotOpenMailClient);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not send email", ex, true);
                await Alerts.ShowError(string.Format(Strings.CouldNotSendMessageFormat, ex.Message));
            }
        }

        /// <summary>
        /// Same gating as OnThirdPartyLibraries, but the push is not awaited, so the analytics
        /// event is logged right after navigation starts.
        /// </summary>
        private void OnAirQualityIndex()
        {
            CanNavigateCmd = false;
            navigationService.NavigateAsync("AirQualityIndexesInfoPage", useModalNavigation: true);
            analyticsService.LogEvent(AnalyticsEvents.AirQualityIndexesOpenedFromSettings);
        }

        /// <summary>
        /// Same gating and unawaited modal push as OnAirQualityIndex, with its own analytics event.
        /// </summary>
        private void OnAirQualityNorms()
        {
            CanNavigateCmd = false;
            navigationService.NavigateAsync("AirQualityNormsInfoPage", useModalNavigation: true);
            analyticsService.LogEvent(AnalyticsEvents.NormsOpenedFromSettings);
        }

        private void OnTermsOfUse()
        {
            Device.OpenUri(new Uri("https://www.airquality-app.example/daily-air-quality-terms-of-use"));
        }

        private void OnPrivacyPolicy()
        {
            Device.OpenUri(new Uri("https://www.airquality-app.example/privacy-policy"));
        }

        /// <summary>
        /// Shows the indicator and waits one second before asking the purchase service to restore
        /// the premium package. The label is updated from the result before the indicator hides.
        /// The alert then tells the user whether anything was restored.
        /// </summary>
        private async void OnRestorePurchases()
        {
            progressService.ShowIndicator(Strings.Restoring, true);
            await Task.Delay(1000);
            var restored = await inAppPurchaseService.RestorePurchase(InAppProductId.PremiumPackage);
            PurchaseLabel = restored ? Strings.BoughtDesc : Strings.NotBoughtDesc;
            progressService.HideIndicator();

            if (restored)
                await Alerts.ShowAlert(Strings.RestoredPurchases, Strings.YouCanActivatePurchases, Strings.Ok);
            else
                await Alerts.ShowAlert(Strings.RestoredPurchases, Strings.YouDontHavePurchases, Strings.Ok);
        }

        /// <summary>
        /// Saves the flag, broadcasts it through MessagingCenter, logs it and records an enabled or
        /// disabled analytics event. It only runs from the OnPropertyChanged override.
        /// </summary>
        private void SetDarkWidget()
        {
            settingsService.SetSetting(SettingsKey.IsDarkWidgetKey, IsDarkWidget);
            MessagingCenter.Send<object, bool>(this, NotificationsKey.IsDarkWidget, IsDarkWidget);
            Logger.Info($"IsDarkWidget changed to {IsDarkWidget}");
            analyticsService.LogEvent(IsDarkWidget ? AnalyticsEvents.DarkWidgetEnabled : AnalyticsEvents.DarkWidgetDisabled);
        }

        /// <summary>
        /// Same steps as SetDarkWidget, for the dark-values flag and its own setting key, message
        /// and events.
        /// </summary>
        private void SetHasDarkValuesOnWidget()
        {
            settingsService.SetSetting(SettingsKey.HasDarkValuesOnWidgetKey, HasDarkValuesOnWidget);
            MessagingCenter.Send<object, bool>(this, NotificationsKey.HasDarkValuesOnWidget, HasDarkValuesOnWidget);
            Logger.Info($"HasDarkValuesOnWidget changed to {HasDarkValuesOnWidget}");
            analyticsService.LogEvent(HasDarkValuesOnWidget ? AnalyticsEvents.DarkWidgetValuesEnabled : AnalyticsEvents.DarkWidgetValuesDisabled);
        }

        /// <summary>
        /// Applies a new index selection only when online. Offline, it turns tracking off, reloads
        /// the stored value so this handler does not run again, turns tracking back on and shows
        /// the no-internet alert.
        /// </summary>
        private void SetSelectedAirQualityIndex()
        {
            if (!connectivityService.HasInternetConnection)
            {
                trackSelectedAirQualityIndex = false;
                SelectedAirQualityIndex = settingsService.GetSetting(SettingsKey.AirQualityIndexKey, AirQualityIndex.EU);
                trackSelectedAirQualityIndex = true;
                Alerts.ShowNoInternet();
                return;
            }

            // When online, updates the display name, saves the index and broadcasts it. It then
            // asks for a station refresh and re-registers the device with the stored station data
            // before logging.
            SelectedAirQualityIndexName = AirQualityIndexToText(SelectedAirQualityIndex);
            settingsService.SetSetting(SettingsKey.AirQualityIndexKey, SelectedAirQualityIndex);
            MessagingCenter.Send<object, AirQualityIndex>(this, NotificationsKey.AirQualityIndexUpdated, SelectedAirQualityIndex);
            MessagingCenter.Send<object>(this, NotificationsKey.RefreshStation);
            // Falls back to null when no station data is stored; that null is passed straight to
            // RegisterDevice.
            var stationData = settingsService.GetSetting<StationAllData>(SettingsKey.StationDataKey, null);
            notificationUtils.RegisterDevice(null, stationData);
            Logger.Info($"SelectedAirQualityIndex changed to {SelectedAirQualityIndex}");
            analyticsService.LogEvent(AnalyticsEvents.ChangedAirQualityIndex, new Dictionary<string, string>
            {
                { AnalyticsParameters.Value, AirQualityIndexToText(SelectedAirQualityIndex) }
            });
        }

        /// <summary>
        /// Offers the two supported indexes as display text, with the current selection
        /// preselected.
        /// </summary>
        private void OnSelectIndexCommand()
        {
            var options = new List<AirQualityIndex>()
            {
                AirQualityIndex.EU,
                AirQualityIndex.DailyAirQuality,
            }.Select(AirQualityIndexToText).ToList();

            pickerService.ShowCustomPicker<string>(Strings.SelectIndex,
                                                   AirQualityIndexToText(SelectedAirQualityIndex),
                                                   options,
                                                   false,
                                                   value => SelectedAirQualityIndex = (AirQualityIndex)options.IndexOf(value));
        }

        /// <summary>
        /// Maps an index to its localized name. Any value other than the two handled ones gives an
        /// empty string.
        /// </summary>
        private string AirQualityIndexToText(AirQualityIndex index)
        {
            switch (index)
            {
                case AirQualityIndex.EU: return Strings.EuropeanIndex;
                case AirQualityIndex.DailyAirQuality: return Strings.DailyAirQualityIndex;
                default: return "";
            }
        }
    }
}
