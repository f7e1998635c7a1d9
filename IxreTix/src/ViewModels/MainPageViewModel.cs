/*
 * Drives the main air-quality screen: it loads the saved or nearest station, downloads its data,
 * and turns that data into gauges, a colour, a quality text and a 24-hour chart for one sensor.
 * StationData is the hub: setting it raises PropertyChanged, and the OnPropertyChanged override
 * recomputes gauges, colour and text, while RefreshData also saves it and rebuilds the chart. The
 * notification and widget switches are two-way bound flags whose changes start purchase checks and
 * device registration, unless they are set through the WithoutNotify helpers. Navigation commands
 * share CanNavigateCmd, which is cleared when a modal page opens and set again in OnNavigatedTo.
 * MessagingCenter messages trigger refreshes from outside and broadcast setting changes to other
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using Prism.Commands;
using Prism.Navigation;
using IxreTix.Helpers;
using IxreTix.Models;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
	public class MainPageViewModel : ViewModelBase
	{
		private readonly IStationsCache stationsCache;
		private readonly IConnectivityService connectivityService;
		private readonly ISettingsService settingsService;
		private readonly IProgressService progressService;
		private readonly INotificationUtils notificationUtils;
		private readonly IInAppPurchaseService inAppPurchaseService;
		/// <summary>
		/// When false, a change to NotificationsEnabled updates the UI without starting
		/// registration; starts false, so the switch is inert until LoadData or a WithoutNotify
		/// helper has run once.
		/// </summary>
		private bool trackSwitchChanges;
		/// <summary>
		/// Same role as trackSwitchChanges, for WidgetEnabled and SetWidget.
		/// </summary>
		private bool trackWidgetChanges;
		/// <summary>
		/// Static so a newly built view model can find and unsubscribe the previous instance's
		/// MessagingCenter handlers; holds the last constructed instance.
		/// </summary>
		private static object subscriber;

		private DelegateCommand selectStationCommand;
		private DelegateCommand infoCommand;
		private DelegateCommand notificationSettingsCommand;
		private DelegateCommand showInfoPageCommand;
		private DelegateCommand showMapCommand;
		private DelegateCommand showRankingCommand;
		private DelegateCommand showCountryRankingCommand;
		private DelegateCommand airQualityNormsCommand;
		private SafeDelegateCommand refreshCommand;
		private SafeDelegateCommand<string> setChartCommand;
		private StationAllData stationData;
		private string airQuality;
		private GaugeData[] gauges;
		private Color airQualityColor;
		/// <summary>
		/// Starts empty rather than null so a bound chart has something to draw before the first
		/// refresh.
		/// </summary>
		private ChartPoint[] chartPoints = new ChartPoint[0];
		private string[] chartLabels = new string[0];
		/// <summary>
		/// Replaced by the truncated norm of the charted sensor in RefreshChart.
		/// </summary>
		private int normValue = 100;
		private bool isRefreshing;
		private bool notificationsEnabled;
		private bool widgetEnabled;
		private string chartDescription;
		private string chartDescriptionNorm;
		private string currentSensor;
		private bool hasPM25;
		private bool hasPM10;
		private bool hasO3;
		private bool hasNO2;
		private bool hasCO;
		private bool hasSO2;
		private bool hasC6H6;
		/// <summary>
		/// Backing flag for CanNavigateCmd; each navigation handler clears it before opening a
		/// page, and OnNavigatedTo sets it back to true.
		/// </summary>
		private bool _canNavigateCmd = true;

		public DelegateCommand SelectStationCommand
		{
			get => selectStationCommand;
			set
			{
				if (Equals(selectStationCommand, value)) return;
				selectStationCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand InfoCommand
		{
			get => infoCommand;
			set
			{
				if (Equals(infoCommand, value)) return;
				infoCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand NotificationSettingsCommand
		{
			get => notificationSettingsCommand;
			set
			{
				if (Equals(notificationSettingsCommand, value)) return;
				notificationSettingsCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand ShowInfoPageCommand
		{
			get => showInfoPageCommand;
			set
			{
				if (Equals(showInfoPageCommand, value)) return;
				showInfoPageCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand ShowMapCommand
		{
			get => showMapCommand;
			set
			{
				if (Equals(showMapCommand, value)) return;
				showMapCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand ShowRankingCommand
		{
			get => showRankingCommand;
			set
			{
				if (Equals(showRankingCommand, value)) return;
				showRankingCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand ShowCountryRankingCommand
		{
			get => showCountryRankingCommand;
			set
			{
				if (Equals(showCountryRankingCommand, value)) return;
				showCountryRankingCommand = value;
				OnPropertyChanged();
			}
		}

		public DelegateCommand AirQualityNormsCommand
		{
			get => airQualityNormsCommand;
			set
			{
				if (Equals(airQualityNormsCommand, value)) return;
				airQualityNormsCommand = value;
				OnPropertyChanged();
			}
		}

		public SafeDelegateCommand RefreshCommand
		{
			get => refreshCommand;
			set
			{
				if (Equals(refreshCommand, value)) return;
				refreshCommand = value;
				OnPropertyChanged();
			}
		}

		public SafeDelegateCommand<string> SetChartCommand
		{
			get => setChartCommand;
			set
			{
				if (Equals(setChartCommand, value)) return;
				setChartCommand = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Setting this drives the recomputation in the OnPropertyChanged override; Equals compares
		/// references unless StationAllData overrides it.
		/// </summary>
		public StationAllData StationData
		{
			get => stationData;
			set
			{
				if (Equals(stationData, value)) return;
				stationData = value;
				OnPropertyChanged();
			}
		}

		public string AirQuality
		{
			get => airQuality;
			set
			{
				if (string.Equals(airQuality, value, StringComparison.Ordinal)) return;
				airQuality = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Always four entries once SetGauges has run, padded with no-data gauges.
		/// </summary>
		public GaugeData[] Gauges
		{
			get => gauges;
			set
			{
				if (Equals(gauges, value)) return;
				gauges = value;
				OnPropertyChanged();
			}
		}

		public Color AirQualityColor
		{
			get => airQualityColor;
			set
			{
				if (airQualityColor == value) return;
				airQualityColor = value;
				OnPropertyChanged();
			}
		}

		public ChartPoint[] ChartPoints
		{
			get => chartPoints;
			set
			{
				if (Equals(chartPoints, value)) return;
				chartPoints = value;
				OnPropertyChanged();
			}
		}

		public string[] ChartLabels
		{
			get => chartLabels;
			set
			{
				if (Equals(chartLabels, value)) return;
				chartLabels = value;
				OnPropertyChanged();
			}
		}

		public int NormValue
		{
			get => normValue;
			set
			{
				if (normValue == value) return;
				normValue = value;
				OnPropertyChanged();
			}
		}

		public bool IsRefreshing
		{
			get => isRefreshing;
			set
			{
				if (isRefreshing == value) return;
				isRefreshing = value;
				OnPropertyChanged();
			}
		}

		public bool NotificationsEnabled
		{
			get => notificationsEnabled;
			set
			{
				if (notificationsEnabled == value) return;
				notificationsEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool WidgetEnabled
		{
			get => widgetEnabled;
			set
			{
				if (widgetEnabled == value) return;
				widgetEnabled = value;
				OnPropertyChanged();
			}
		}

		public string ChartDescription
		{
			get => chartDescription;
			set
			{
				if (string.Equals(chartDescription, value, StringComparison.Ordinal)) return;
				chartDescription = value;
				OnPropertyChanged();
			}
		}

		public string ChartDescriptionNorm
		{
			get => chartDescriptionNorm;
			set
			{
				if (string.Equals(chartDescriptionNorm, value, StringComparison.Ordinal)) return;
				chartDescriptionNorm = value;
				OnPropertyChanged();
			}
		}

		public string CurrentSensor
		{
			get => currentSensor;
			set
			{
				if (string.Equals(currentSensor, value, StringComparison.Ordinal)) return;
				currentSensor = value;
				OnPropertyChanged();
			}
		}

		public bool HasPM25
		{
			get => hasPM25;
			set
			{
				if (hasPM25 == value) return;
				hasPM25 = value;
				OnPropertyChanged();
			}
		}

		public bool HasPM10
		{
			get => hasPM10;
			set
			{
				if (hasPM10 == value) return;
				hasPM10 = value;
				OnPropertyChanged();
			}
		}

		public bool HasO3
		{
			get => hasO3;
			set
			{
				if (hasO3 == value) return;
				hasO3 = value;
				OnPropertyChanged();
			}
		}

		public bool HasNO2
		{
			get => hasNO2;
			set
			{
				if (hasNO2 == value) return;
				hasNO2 = value;
				OnPropertyChanged();
			}
		}

		public bool HasCO
		{
			get => hasCO;
			set
			{
				if (hasCO == value) return;
				hasCO = value;
				OnPropertyChanged();
			}
		}

		public bool HasSO2
		{
			get => hasSO2;
			set
			{
				if (hasSO2 == value) return;
				hasSO2 = value;
				OnPropertyChanged();
			}
		}

		public bool HasC6H6
		{
			get => hasC6H6;
			set
			{
				if (hasC6H6 == value) return;
				hasC6H6 = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// On iOS the getter always returns true, so those commands never disable there; elsewhere
		/// it follows the flag, which blocks a second tap from opening another page while one is
		/// opening.
		/// </summary>
		public bool CanNavigateCmd
		{
			get => Device.RuntimePlatform == Device.iOS || _canNavigateCmd;
			set
			{
				if (_canNavigateCmd == value) return;
				_canNavigateCmd = value;
				OnPropertyChanged();
			}
		}

		public MainPageViewModel(INavigationService navigationService,
			IStationsCache stationsCache,
			IConnectivityService connectivityService,
			ISettingsService settingsService,
			IProgressService progressService,
			INotificationUtils notificationUtils,
			IInAppPurchaseService inAppPurchaseService) : base(navigationService)
		{
			this.stationsCache = stationsCache;
			this.connectivityService = connectivityService;
			this.settingsService = settingsService;
			this.progressService = progressService;
			this.notificationUtils = notificationUtils;
			this.inAppPurchaseService = inAppPurchaseService;

			// Passes a getter rather than the value, so later reads see whatever StationData holds
			// then.
			this.notificationUtils.Initialize(() => StationData);

			// ObservesCanExecute re-queries CanExecute whenever CanNavigateCmd raises
			// PropertyChanged.
			SelectStationCommand = new DelegateCommand(OnSelectStation).ObservesCanExecute(() => CanNavigateCmd);
			RefreshCommand = new SafeDelegateCommand(OnRefreshCommand);
			InfoCommand = new DelegateCommand(OnShowInfo).ObservesCanExecute(() => CanNavigateCmd);
			NotificationSettingsCommand = new DelegateCommand(OnNotificationSettings).ObservesCanExecute(() => CanNavigateCmd);
			ShowInfoPageCommand = new DelegateCommand(OnShowInfoPage).ObservesCanExecute(() => CanNavigateCmd);
			// CanSetChart disables the button for the sensor already charted; RefreshChart raises
			// CanExecuteChanged after CurrentSensor changes.
			SetChartCommand = new SafeDelegateCommand<string>(OnSetChart, CanSetChart);
			ShowMapCommand = new SafeDelegateCommand(OnShowMapCommand).ObservesCanExecute(() => CanNavigateCmd);
			ShowRankingCommand = new SafeDelegateCommand(OnShowRankingCommand).ObservesCanExecute(() => CanNavigateCmd);
			ShowCountryRankingCommand = new SafeDelegateCommand(OnShowCountryRankingCommand).ObservesCanExecute(() => CanNavigateCmd);
			AirQualityNormsCommand = new DelegateCommand(OnAirQualityNormsCommand).ObservesCanExecute(() => CanNavigateCmd);

			// Only one instance stays subscribed: handlers left by an earlier view model are
			// removed before this one subscribes, so one message does not refresh twice.
			if (subscriber != null)
			{
				Logger.Info("Unsubscribed old reference");
				MessagingCenter.Unsubscribe<object>(subscriber, NotificationsKey.OnActivated);
				MessagingCenter.Unsubscribe<object>(subscriber, NotificationsKey.RefreshStation);
			}

			MessagingCenter.Subscribe<object>(this, NotificationsKey.OnActivated, OnActivate);
			MessagingCenter.Subscribe<object>(this, NotificationsKey.RefreshStation, OnRefresh);
			subscriber = this;
		}

		/// <summary>
		/// Three cases by navigation mode and parameters: back with a chosen station, back from the
		/// subscription page with an activation result, or a fresh arrival that loads everything.
		/// </summary>
		public override async void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			// Re-enables the navigation commands that were disabled when the modal page opened.
			CanNavigateCmd = true;

			if (parameters.GetNavigationMode() == NavigationMode.Back && parameters.ContainsKey("station"))
			{
				var station = (Station)parameters["station"];

				// GPS detection is skipped so the user's explicit choice is not replaced by the
				// nearest station straight away.
				await RefreshData(station, skipGpsLocation: true);
				await notificationUtils.RegisterDevice();
				return;
			}

			if (parameters.GetNavigationMode() == NavigationMode.Back && parameters.ContainsKey("activated"))
			{
				// Both casts throw if the values are missing or of another type; "feature" must be
				// present whenever "activated" is.
				var isActivated = (bool)parameters["activated"];
				var feature = (string)parameters["feature"];

				Logger.Info($"Subscription purchase - activated={isActivated}");

				if (isActivated)
				{
					// The setting is saved without going back through SetNotifications, so no
					// second purchase check runs.
					if (feature == "notifications")
						SaveNotificationsSetting();
					if (feature == "widget")
						SaveWidgetSetting();
				}
				else
				{
					// On a cancelled or failed purchase both switches are turned off quietly,
					// undoing the toggle that opened the subscription page.
					SetNotificationsEnabledWithoutNotify(false);
					SetWidgetWithoutNotify(false);
				}

				return;
			}

			// Back navigation with neither key does nothing, so the current data stays on screen.
			if (parameters.GetNavigationMode() == NavigationMode.New)
			{
				await LoadData();
			}
		}

		private bool firstActivate = true;

		public async void OnActivate(object sender)
		{
			// The first activation on Android is ignored, so the refresh that LoadData starts is
			// not doubled; later activations refresh.
			if (Device.RuntimePlatform == Device.Android && firstActivate)
			{
				firstActivate = false;
				Logger.Info("Skipped first activate on Android");
				return;
			}

			// The station data refresh and the station list download run in parallel.
			await Task.WhenAll(RefreshData(StationData?.Station), stationsCache.GetStations());
		}

		public async void OnRefresh(object sender)
		{
			await RefreshData(StationData?.Station);
		}

		/// <summary>
		/// Disables notifications and widget when a subscription that was in use is no longer
		/// valid. Example: widget on and not purchased gives wasEnabled true,
		/// CheckSubscriptionAndUpdate returns false, so both settings are cleared, listeners are
		/// told, the user is warned and the device is unregistered.
		/// </summary>
		private async void CheckSubscription()
		{
			var wasEnabled = settingsService.GetSetting(SettingsKey.EnabledNotificationsKey, false) ||
			                 settingsService.GetSetting(SettingsKey.WidgetKey, false) ||
			                 inAppPurchaseService.IsPurchased(InAppProductId.PremiumPackage);

			Logger.Info($"Checking subscription (was enabled = {wasEnabled})...");

			// If nothing premium was ever enabled there is nothing to revoke, so it counts as
			// purchased and returns without asking the store.
			var isPurchased = !wasEnabled;

			if (!isPurchased)
				isPurchased = await inAppPurchaseService.CheckSubscriptionAndUpdate();
			if (isPurchased) return;

			Logger.Info("Showing subscription expired. Disabling features....");
			settingsService.SetSetting(SettingsKey.EnabledNotificationsKey, false);
			settingsService.SetSetting(SettingsKey.WidgetKey, false);
			// Tells widget listeners directly, because SetWidgetWithoutNotify below bypasses
			// SaveWidgetSetting.
			MessagingCenter.Send<object, bool>(this, NotificationsKey.WidgetUpdated, false);
			SetWidgetWithoutNotify(false);
			SetNotificationsEnabledWithoutNotify(false);
			Alerts.ShowWarning(Strings.YourSubscriptionExpired);

			await notificationUtils.UnregisterDevice();
		}

		/// <summary>
		/// Called only for NavigationMode.New; reads saved settings before any network work so the
		/// switches and last known data appear at once.
		/// </summary>
		private async Task LoadData()
		{
			// async void: runs without being awaited, in parallel with the loading below.
			CheckSubscription();

			var notificationSettingsEnabled = settingsService.GetSetting(SettingsKey.EnabledNotificationsKey, false);
			var widgetEnabled = settingsService.GetSetting(SettingsKey.WidgetKey, false);
			var stationData = LoadStationData();

			// These calls also turn change tracking on for both switches for the first time.
			SetNotificationsEnabledWithoutNotify(notificationSettingsEnabled);
			SetWidgetWithoutNotify(widgetEnabled);

			if (stationData == null)
			{
				Logger.Info("Station data not found");
				// Shows a default station at once; if GetClosestStation returns null, RefreshData
				// falls back to that default's Station.
				StationData = stationsCache.GetDefaultStation();

				var closest = await stationsCache.GetClosestStation();
				await Task.WhenAll(RefreshData(closest), stationsCache.GetStations());
			}
			else
			{
				StationData = stationData;
				// stationData is non-null in this branch, so the null-conditional only guards its
				// Station.
				await Task.WhenAll(RefreshData(stationData?.Station), stationsCache.GetStations());
			}
		}

		/// <summary>
		/// Persists the current data and broadcasts it so other listeners receive the same station.
		/// </summary>
		private void SaveStationData()
		{
			settingsService.SetSetting(SettingsKey.StationDataKey, StationData);
			MessagingCenter.Send<object, StationAllData>(this, NotificationsKey.StationDataUpdated, StationData);
		}

		private StationAllData LoadStationData() => settingsService.GetSetting<StationAllData>(SettingsKey.StationDataKey, null);

		/// <summary>
		/// Central refresh path: downloads, publishes, saves and charts the data, then may switch
		/// to the GPS-nearest station. A null station means refresh the current one; nothing
		/// happens if none is known or a refresh is running.
		/// </summary>
		private async Task RefreshData(Station station, bool feedback = false, bool skipGpsLocation = false)
		{
			station = station ?? StationData?.Station;
			// IsRefreshing is set around the download in DownloadStationData, so it also keeps
			// overlapping refreshes from starting.
			if (IsRefreshing || station == null) return;

			var stationData = await DownloadStationData(station);
			// A failed download keeps the previous StationData; the user has already been alerted.
			if (stationData == null) return;

			// Only for pull-to-refresh, so the indicator stays visible a second before the data
			// swaps.
			if (feedback) await Task.Delay(1000);

			StationData = stationData;
			Logger.Info($"Selected station with id {StationData?.StationId}");

			SaveStationData();
			Logger.Info("Data refreshed");

			if (feedback)
				TriggerFeedbackIfNeeded();

			// Called without a sensor, so the chart goes back to the first sensor by priority
			// rather than the one picked before.
			RefreshChart();

			// Runs after the chosen station is shown, so the GPS lookup may replace it a second
			// time.
			if (!skipGpsLocation && settingsService.GetSetting(SettingsKey.GpsKey, false))
				await RefreshStationUsingGps(station);
		}

		/// <summary>
		/// With GPS access missing it turns the feature off and tells listeners instead of failing
		/// on each refresh.
		/// </summary>
		private async Task RefreshStationUsingGps(Station currentStation)
		{
			if (!connectivityService.HasGpsAccess)
			{
				await Alerts.ShowWarning(Strings.NoAccessToGpsDisabledDetections);
				settingsService.SetSetting(SettingsKey.GpsKey, false);
				MessagingCenter.Send<object, bool>(this, NotificationsKey.GpsDetectionUpdated, false);
				return;
			}

			Logger.Info("Detecting station using GPS...");
			var closest = await stationsCache.GetClosestStation();

			if (closest != null)
			{
				Logger.Info("Detected station using gps - " + closest.Name);
				// Comparing ids avoids a second download of the station just refreshed.
				if (closest.Id == currentStation?.Id)
				{
					Logger.Info("Current station is the same, skipping refresh...");
					return;
				}

				// skipGpsLocation stops RefreshData from calling back into this method endlessly.
				await RefreshData(closest, skipGpsLocation: true);
				await notificationUtils.RegisterDevice();
			}
			else
			{
				Logger.Info("Could not detect station using gps");
			}
		}

		/// <summary>
		/// Returns null on no connection or failed fetch, after telling the user; callers treat
		/// null as keep the old data.
		/// </summary>
		private async Task<StationAllData> DownloadStationData(Station station)
		{
			if (!connectivityService.HasInternetConnection)
			{
				await Alerts.ShowNoInternet();
				return null;
			}

			// Bound to the pull-to-refresh spinner and read by RefreshData as its guard.
			IsRefreshing = true;
			var stationData = await stationsCache.GetAllData(station);
			IsRefreshing = false;

			if (stationData == null)
			{
				Logger.Info("Could not get stationData");

				await Alerts.ShowWarning(Strings.CouldNotGetRecentData);
			}

			return stationData;
		}

		private void TriggerFeedbackIfNeeded()
		{
			if (Device.RuntimePlatform != Device.iOS) return;

			DependencyService.Get<IHapticFeedbackService>().Feedback(false);
		}

		/// <summary>
		/// Runs after every property setter, so the derived display values follow StationData
		/// without extra calls.
		/// </summary>
		protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			if (args.PropertyName == nameof(StationData))
			{
				SetGauges();
				// With no StationData both methods receive null and the derived values depend on
				// how ColorHelper handles null.
				AirQualityColor = ColorHelper.ColorForAirQuality(StationData?.CurrentAirQualityIndex());
				AirQuality = StationData?.CurrentAirQuality();
			}
			else if (args.PropertyName == nameof(NotificationsEnabled) && trackSwitchChanges)
			{
				// Skipped when the change came from SetNotificationsEnabledWithoutNotify, so
				// code-driven updates do not start a purchase or registration.
				await SetNotifications();
			}
			else if (args.PropertyName == nameof(WidgetEnabled) && trackWidgetChanges)
			{
				await SetWidget();
			}
		}

		/// <summary>
		/// Builds the first four sensors as percentage-of-norm gauges. Example: Value 37.5 and Norm
		/// 25 give 150, label "150%" and gauge value 37.5; a missing norm divides by 1.
		/// </summary>
		private void SetGauges()
		{
			var data = StationData?.Data?.Take(4).ToList() ?? new List<StationSensorData>();
			var gauges = new List<GaugeData>();
			foreach (var sensor in data)
			{
				var roundedPercentage = (int)Math.Round((sensor.Value / (sensor.Norm ?? 1)) * 100);
				gauges.Add(new GaugeData
				{
					SensorName = sensor.Name,
					Label = $"{roundedPercentage}%",
					Value = roundedPercentage / 4.0f,
					Color = ColorHelper.SensorToColor(sensor.Name, sensor.Value, sensor.Norm)
				});
			}

			// Pads to four so the layout always has four gauges, even for stations with fewer
			// sensors or no data.
			while (gauges.Count < 4)
				gauges.Add(new GaugeData
				{
					Label = Strings.NoData,
					Value = 0
				});

			Gauges = gauges.ToArray();
		}

		private void ShowChangeNotificationsErrorIfNeeded(bool result)
		{
			if (result) return;
			Alerts.ShowError(Strings.CouldNotChangeSettings);
		}

		/// <summary>
		/// Turning on needs the premium package; turning off is saved at once.
		/// </summary>
		private async Task SetNotifications()
		{
			if (NotificationsEnabled)
			{
				// False here means the subscription page was shown; its result comes back through
				// OnNavigatedTo with the "activated" key.
				if (await TryPurchaseIfNotBought("notifications"))
					SaveNotificationsSetting();
			}
			else
			{
				SaveNotificationsSetting();
			}
		}

		/// <summary>
		/// Saves the switch state and registers or unregisters the device, then sets the switch to
		/// the state that actually took effect.
		/// </summary>
		private async void SaveNotificationsSetting()
		{
			if (!connectivityService.HasInternetConnection)
			{
				// The short delay lets the switch finish its own toggle before it is flipped back.
				await Task.Delay(100);

				SetNotificationsEnabledWithoutNotify(!NotificationsEnabled);
				await Alerts.ShowNoInternet();

				return;
			}

			progressService.ShowIndicator(Strings.Saving, true);

			try
			{
				// Written before the network call and again after it, so the stored value ends up
				// matching the final switch state.
				settingsService.SetSetting(SettingsKey.EnabledNotificationsKey, NotificationsEnabled);

				bool result;

				if (NotificationsEnabled)
				{
					result = await notificationUtils.RegisterDevice();
					ShowChangeNotificationsErrorIfNeeded(result);
					await Task.Delay(100);
					// Enabling: the switch stays on only if registration succeeded.
					SetNotificationsEnabledWithoutNotify(result);
				}
				else
				{
					result = await notificationUtils.UnregisterDevice();
					ShowChangeNotificationsErrorIfNeeded(result);
					await Task.Delay(100);
					// Disabling: a failed unregister sets the switch back on, since the device is
					// still registered.
					SetNotificationsEnabledWithoutNotify(!result);
				}

				settingsService.SetSetting(SettingsKey.EnabledNotificationsKey, NotificationsEnabled);
				MessagingCenter.Send<object, bool>(this, NotificationsKey.NotificationsUpdated, NotificationsEnabled);
				analyticsService.LogEvent(
					NotificationsEnabled ? AnalyticsEvents.NotificationsEnabled : AnalyticsEvents.NotificationsDisabled);

				Logger.Info($"Notification enabled = {NotificationsEnabled}");
			}
			finally
			{
				progressService.HideIndicator();
			}
		}

		private async Task SetWidget()
		{
			if (WidgetEnabled)
			{
				if (await TryPurchaseIfNotBought("widget"))
					SaveWidgetSetting();
			}
			else
			{
				SaveWidgetSetting();
			}
		}

		/// <summary>
		/// Unlike notifications there is no network step, so the value is stored and broadcast as
		/// it is.
		/// </summary>
		private void SaveWidgetSetting()
		{
			settingsService.SetSetting(SettingsKey.WidgetKey, WidgetEnabled);
			MessagingCenter.Send<object, bool>(this, NotificationsKey.WidgetUpdated, WidgetEnabled);
			analyticsService.LogEvent(WidgetEnabled ? AnalyticsEvents.WidgetEnabled : AnalyticsEvents.WidgetDisabled);
			Logger.Info($"Widget enabled = {WidgetEnabled}");
		}

		/// <summary>
		/// Returns true only when the premium package is already owned; otherwise opens the
		/// subscription page with feature and price and returns false, also on any exception.
		/// </summary>
		private async Task<bool> TryPurchaseIfNotBought(string feature)
		{
			try
			{
				if (inAppPurchaseService.IsPurchased(InAppProductId.PremiumPackage))
					return true;

				progressService.ShowIndicator(Strings.Loading, true);
				var price = await inAppPurchaseService.GetPrice(InAppProductId.PremiumPackage);
				// Not reached if GetPrice throws; the indicator is not hidden on that path.
				progressService.HideIndicator();

				Logger.Info("Detected not purchased " + feature);

				var parameters = new NavigationParameters
				{
					{"feature", feature},
					{"price", price}
				};
				await navigationService.NavigateAsync("SubscriptionPage", parameters, useModalNavigation: true);
				return false;
			}
			catch (Exception ex)
			{
				Logger.Error("Purchase check failed", ex, true);
				return false;
			}
		}

		/// <summary>
		/// Both helpers bracket the assignment with the tracking flag, so the setter's
		/// PropertyChanged does not reach SetNotifications or SetWidget.
		/// </summary>
		private void SetNotificationsEnabledWithoutNotify(bool value)
		{
			trackSwitchChanges = false;
			NotificationsEnabled = value;
			trackSwitchChanges = true;
		}

		private void SetWidgetWithoutNotify(bool value)
		{
			trackWidgetChanges = false;
			WidgetEnabled = value;
			trackWidgetChanges = true;
		}

		private void OnShowInfo()
		{
			CanNavigateCmd = false;

			// Assumes StationData is set; a null here throws before navigation.
			var parameters = new NavigationParameters
			{
				{"airQuality", StationData.CurrentAirQuality()},
				{"airQualityIndex", StationData.CurrentAirQualityIndex()}
			};

			// Not awaited, so the analytics event is logged right after navigation starts.
			navigationService.NavigateAsync("AirQualityPage", parameters, useModalNavigation: true);

			analyticsService.LogEvent(AnalyticsEvents.AirQualityOpened);
		}

		private void OnNotificationSettings()
		{
			// Settings open only while notifications are on; the command stays enabled but does
			// nothing otherwise.
			if (!NotificationsEnabled) return;

			CanNavigateCmd = false;

			var parameters = new NavigationParameters
			{
				{"saveCommand", new SafeDelegateCommand<NotificationSettings>(async x => await notificationUtils.SaveNotificationSettings(x))},
				{"notificationSettings", notificationUtils.GetNotificationSettings()}
			};

			navigationService.NavigateAsync("NotificationSettingsPage", parameters, useModalNavigation: true);
		}

		private async void OnSelectStation()
		{
			if (!connectivityService.HasInternetConnection)
			{
				await Alerts.ShowNoInternet();
				return;
			}

			CanNavigateCmd = false;
			await navigationService.NavigateAsync("StationsPage", useModalNavigation: true);
		}

		private async void OnRefreshCommand()
		{
			// Null station means the current one; true turns on the one-second delay and haptic
			// feedback.
			await RefreshData(null, true);
			analyticsService.LogEvent(AnalyticsEvents.RefreshTapped);
		}

		private async void OnShowInfoPage()
		{
			CanNavigateCmd = false;
			await navigationService.NavigateAsync("InfoPage", useModalNavigation: true);
		}

		/// <summary>
		/// Returns false for the sensor already charted, so tapping it again does nothing.
		/// </summary>
		private bool CanSetChart(string sensor) => CurrentSensor != sensor;

		private void OnSetChart(string sensor)
		{
			RefreshChart(sensor);
			analyticsService.LogEvent(AnalyticsEvents.ChangedChartSensor, new Dictionary<string, string>
			{
				[AnalyticsParameters.Sensor] = sensor
			});
		}

		/// <summary>
		/// Waits for the station list at most 40 seconds, then uses whatever AllStations holds,
		/// even if the download is still running; the indicator shows only if loading takes over
		/// 300 milliseconds.
		/// </summary>
		private async void OnShowMapCommand()
		{
			if (!connectivityService.HasInternetConnection)
			{
				await Alerts.ShowNoInternet();
				return;
			}

			progressService.ShowIndicatorWithDelay(Strings.DownloadingStations, 300, true);

			var download = stationsCache.GetStations();
			await Task.WhenAny(download, Task.Delay(40000));

			var stations = stationsCache.AllStations;
			progressService.CancelShowIndicator();
			progressService.HideIndicator();

			if (stations == null || !stations.Any())
			{
				await Alerts.ShowError(Strings.CouldNotLoadStations);
			}
			else
			{
				CanNavigateCmd = false;
				var parameters = new NavigationParameters { { "stations", stations } };
				await navigationService.NavigateAsync(nameof(Views.StationsMapPage), parameters, useModalNavigation: true);
				analyticsService.LogEvent(AnalyticsEvents.ClickedToSeeSmogOnPolishMap);
			}
		}

		private void OnShowRankingCommand() => ShowRanking(false);

		private void OnShowCountryRankingCommand() => ShowRanking(true);

		/// <summary>
		/// Shared by city and country ranking; like the map command it gives up waiting after 40
		/// seconds and checks the cached list.
		/// </summary>
		private async void ShowRanking(bool byCountry)
		{
			if (!connectivityService.HasInternetConnection)
			{
				await Alerts.ShowNoInternet();
				return;
			}

			progressService.ShowIndicatorWithDelay(Strings.DownloadingStations, 300, true);

			var download = stationsCache.GetStations();
			await Task.WhenAny(download, Task.Delay(40000));

			var stations = stationsCache.AllStations;
			progressService.CancelShowIndicator();
			progressService.HideIndicator();

			if (stations == null || !stations.Any())
			{
				await Alerts.ShowError(Strings.CouldNotLoadStations);
			}
			else
			{
				CanNavigateCmd = false;

				var parameters = new NavigationParameters
				{
					{"stations", stations},
					{"byCountry", byCountry},
					{"station", StationData},
					{"pm25Norm", StationData?.Data?.FirstOrDefault(x => x.Name == "PM2.5")?.Norm ?? 25.0d},
					{"pm10Norm", StationData?.Data?.FirstOrDefault(x => x.Name == "PM10")?.Norm ?? 50.0d}
				};

				await navigationService.NavigateAsync(nameof(Views.RankingPage), parameters,
					useModalNavigation: true);

				analyticsService.LogEvent(AnalyticsEvents.ClickedShowRanking);
			}
		}

		private void OnAirQualityNormsCommand()
		{
			CanNavigateCmd = false;

			var parameters = new NavigationParameters { { "fromMainScreen", true } };
			navigationService.NavigateAsync("AirQualityNormsInfoPage", parameters, useModalNavigation: true);
			analyticsService.LogEvent(AnalyticsEvents.NormsOpenedFromMain);
		}

		/// <summary>
		/// A sensor counts as available only with more than two non-null readings; the same rule
		/// picks the default sensor in RefreshChart.
		/// </summary>
		private void SetAvailableSensors()
		{
			HasPM25 = StationData?.Data?.Any(x => x.Name == "PM2.5" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
			HasPM10 = StationData?.Data?.Any(x => x.Name == "PM10" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
			HasNO2 = StationData?.Data?.Any(x => x.Name == "NO2" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
			HasCO = StationData?.Data?.Any(x => x.Name == "CO" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
			HasO3 = StationData?.Data?.Any(x => x.Name == "O3" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
			HasSO2 = StationData?.Data?.Any(x => x.Name == "SO2" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
			HasC6H6 = StationData?.Data?.Any(x => x.Name == "C6H6" && x.AllReadings?.Count(y => y.Value != null) > 2) ?? false;
		}

		/// <summary>
		/// Charts the given sensor, or with none the first by priority order that has more than two
		/// non-null readings. Example: a station with PM2.5 having two readings and PM10 having
		/// five charts PM10.
		/// </summary>
		private void RefreshChart(string sensor = null)
		{
			SetAvailableSensors();

			if (string.IsNullOrEmpty(sensor))
			{
				var order = new List<string> { "PM2.5", "PM10", "CO", "O3", "NO2", "SO2", "C6H6" };
				sensor = StationData?.Data
					         ?.Where(x => order.Contains(x.Name))
					         .OrderBy(x => order.IndexOf(x.Name))
					         .FirstOrDefault(x => x.AllReadings?.Count(y => y.Value != null) > 2)?.Name;

				if (sensor == null)
				{
					// No chartable sensor: the chart is cleared, but CurrentSensor and ChartLabels
					// keep their previous values.
					ChartDescription = null;
					ChartDescriptionNorm = null;
					ChartPoints = new ChartPoint[0];
					return;
				}
			}

			CurrentSensor = sensor;
			// Needed because CanSetChart depends on CurrentSensor and Prism does not re-query it
			// by itself.
			SetChartCommand.RaiseCanExecuteChanged();

			var data = StationData?.Data?.FirstOrDefault(x => x.Name == sensor);
			// A missing norm becomes 1.0, so the chart runs on raw values and no norm text is
			// shown.
			var norm = data?.Norm ?? 1.0d;
			var (points, labels) = ChartHelper.GetChart24hData(StationData, sensor, norm);

			// The cast truncates: a norm of 40.8 shows as 40.
			NormValue = (int)norm;
			ChartLabels = labels;
			ChartPoints = points;
			ChartDescription = data?.FullName;
			ChartDescriptionNorm = data?.Norm != null ? $"{Strings.Norm}: {NormValue} μg/m³" : null;
		}
	}
}
