/*
 * Runs a modal station picker. When the page is opened, it first loads one page of stations
 * grouped by city from the cache, then replaces it with the full list. From there the user can
 * filter, pick a station, turn on GPS detection, or open a map. A station picked by hand or found
 * by GPS is returned to the caller through GoBackAsync under the "station" key. Property setters
 * raise change notifications only when the value really changes, and the OnPropertyChanged
 * override turns those notifications into side effects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using Prism.Commands;
using Prism.Navigation;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class StationsPageViewModel : ViewModelBase
    {
        private readonly IStationsCache stationsCache;
        private readonly IProgressService progressService;
        private readonly ISettingsService settingsService;
        private readonly IConnectivityService connectivityService;

        private SafeDelegateCommand backCommand;
        private DelegateCommand showMapCommand;
        private GroupedStations stations = new GroupedStations();
        private string filterPhrase;
        private bool gpsStationDetection;
        private Station selectedStation;
        /// <summary>
        /// True only while the constructor runs. This stops the saved GPS setting, applied in the
        /// constructor, from running SetGpsStationDetection, which would save the setting again,
        /// broadcast it and possibly start a search. Because the field is readonly, only the
        /// constructor can change it.
        /// </summary>
        private readonly bool loading = true;
        private bool stationsLoaded;
        /// <summary>
        /// Counts groups plus stations. For example, two cities with 3 and 4 stations give 2 + 7 =
        /// 9.
        /// </summary>
        private int cellsCount;

        public StationsPageViewModel(INavigationService navigationService,
                                     IStationsCache stationsCache,
                                     IProgressService progressService,
                                     ISettingsService settingsService,
                                     IConnectivityService connectivityService)
            : base(navigationService)
        {
            this.stationsCache = stationsCache;
            this.progressService = progressService;
            this.settingsService = settingsService;
            this.connectivityService = connectivityService;

            BackCommand = new SafeDelegateCommand(OnBack);
            // The map command can run only while StationsLoaded is true. ObservesCanExecute checks
            // it again each time StationsLoaded raises a change.
            ShowMapCommand = new SafeDelegateCommand(OnShowMap).ObservesCanExecute(() => StationsLoaded);

            GpsStationDetection = this.settingsService.GetSetting(SettingsKey.GpsKey, false);

            // From here on, every change to GpsStationDetection runs SetGpsStationDetection.
            loading = false;
        }

        public SafeDelegateCommand BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value)) return;

                backCommand = value;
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

        public GroupedStations Stations
        {
            get => stations;
            set
            {
                if (Equals(stations, value)) return;

                stations = value;
                OnPropertyChanged();
            }
        }

        public string FilterPhrase
        {
            get => filterPhrase;
            set
            {
                // The comparison is ordinal, so a change of letter case alone counts as a new
                // phrase and starts a new search.
                if (string.Equals(filterPhrase, value, StringComparison.Ordinal))
                    return;

                filterPhrase = value;
                OnPropertyChanged();
            }
        }

        public bool GpsStationDetection
        {
            get => gpsStationDetection;
            set
            {
                if (gpsStationDetection == value) return;

                gpsStationDetection = value;
                OnPropertyChanged();
            }
        }

        public Station SelectedStation
        {
            get => selectedStation;
            set
            {
                if (Equals(selectedStation, value)) return;

                selectedStation = value;
                OnPropertyChanged();
            }
        }

        public bool StationsLoaded
        {
            get => stationsLoaded;
            set
            {
                if (stationsLoaded == value) return;

                stationsLoaded = value;
                OnPropertyChanged();
            }
        }

        public int CellsCount
        {
            get => cellsCount;
            set
            {
                if (cellsCount == value) return;

                cellsCount = value;
                OnPropertyChanged();
            }
        }

        private void OnBack()
        {
            // Pairs with the WhiteStatusBar message sent when the page is opened.
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
            navigationService.GoBackAsync(null, useModalNavigation: true);
        }

        private void OnShowMap()
        {
            var parameters = new NavigationParameters
            {
                { "stations", stationsCache.AllStations },
                { "fromStationsList", true }
            };

            navigationService.NavigateAsync("StationsMapPage", parameters, useModalNavigation: true);
            analyticsService.LogEvent(AnalyticsEvents.ClickedToSeeStationsOnMap);
        }

        public override async void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // On return from a page opened from here, such as the map, a "station" parameter is
            // passed straight back to this page's own caller. This closes the picker with the
            // station chosen on that page.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (parameters.ContainsKey("station"))
                    await navigationService.GoBackAsync(parameters, useModalNavigation: true);

                return;
            }

            MessagingCenter.Send<object>(this, NotificationsKey.WhiteStatusBar);
            // Loading waits 130 ms, or 630 ms in total on Android.
            await Task.Delay(130);

            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            StationsLoaded = false;
            // The indicator appears only if loading takes longer than 300 ms. Afterwards the
            // pending show is cancelled and any visible indicator is hidden, which covers loads
            // that end both before and after the delay.
            progressService.ShowIndicatorWithDelay(Strings.Loading, 300);

            await PreloadStations();

            progressService.CancelShowIndicator();
            progressService.HideIndicator();

            // An empty first page is treated as a failure. The full load is then skipped, so
            // StationsLoaded stays false and the map command stays disabled.
            if (!Stations.Any())
            {
                await Alerts.ShowError(Strings.CouldNotLoadStations);
                return;
            }

            // Replaces the preview page with every station and enables the map command.
            await LoadAllStations();
        }

        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            progressService.HideIndicator();
        }

        public override void OnDisappearing()
        {
            progressService.HideIndicator();
            base.OnDisappearing();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // The branches are exclusive, so each notification triggers at most one side effect.
            // Setting SelectedStation back to null inside SelectStation raises a second change,
            // and the null check stops that from recursing.
            if (args.PropertyName == nameof(FilterPhrase))
            {
                SetFilter();
            }
            else if (args.PropertyName == nameof(SelectedStation) && SelectedStation != null)
            {
                SelectStation();
            }
            else if (!loading && args.PropertyName == nameof(GpsStationDetection))
            {
                // Skipped while the constructor applies the saved setting.
                SetGpsStationDetection();
            }
            else if (args.PropertyName == nameof(Stations) && Stations != null)
            {
                // Any assignment to Stations, whether from preload, paging, a full load or a
                // search, recomputes the count here.
                CellsCount = Stations.Count + Stations.SelectMany(x => x).Count();
            }
        }

        public void LoadMore()
        {
            // Paging is turned off while a filter is active, because search results replace
            // Stations entirely.
            if (!string.IsNullOrWhiteSpace(FilterPhrase))
                return;

            // The cache receives the current collection and returns one that includes the next
            // page.
            Stations = stationsCache.LoadNextPage(Stations);
            Logger.Info($"Showing {Stations.Count}/{stationsCache.AllStationsPages.Count} cities...");
        }

        private async Task PreloadStations()
        {
            Stations = await stationsCache.GetFirstPage();
            Logger.Info($"Preloaded {Stations.SelectMany(x => x).Count()} stations, displaying {Stations.Count} cities");
        }

        private async Task LoadAllStations()
        {
            Stations = await stationsCache.GetStations();

            StationsLoaded = true;
            Logger.Info($"Showing {Stations.Count}/{stationsCache.AllStationsPages.Count} cities...");
        }

        private async void SetGpsStationDetection()
        {
            // Internet access is checked first, then GPS access. On a failed check, setting the
            // toggle to false runs this method again with false. That second run saves false,
            // broadcasts the update and stops at the off check.
            if (GpsStationDetection && !connectivityService.HasInternetConnection)
            {
                await Alerts.ShowNoInternet();
                GpsStationDetection = false;
                progressService.HideIndicator();

                return;
            }

            if (GpsStationDetection && !connectivityService.HasGpsAccess)
            {
                await Alerts.ShowWarning(Strings.NoAccessToGps);
                GpsStationDetection = false;
                progressService.HideIndicator();

                return;
            }

            // Runs both when turning detection on and when turning it off, so listeners always see
            // the saved value.
            settingsService.SetSetting(SettingsKey.GpsKey, GpsStationDetection);
            MessagingCenter.Send<object, bool>(this, NotificationsKey.GpsDetectionUpdated, GpsStationDetection);

            if (!GpsStationDetection)
                return;

            analyticsService.LogEvent(AnalyticsEvents.SetGpsDetection);
            progressService.ShowIndicator(Strings.Searching, true);

            // The search indicator stays visible during the lookup, and the failure path below
            // hides it.
            var closestStation = await stationsCache.GetClosestStation();

            if (closestStation == null)
            {
                analyticsService.LogEvent(AnalyticsEvents.GpsStationDetectionError);
                await Alerts.ShowWarning(Strings.CouldNotDetectClosestStations);

                // Resetting the toggle runs this method again, which saves and broadcasts false as
                // described above.
                GpsStationDetection = false;
                progressService.HideIndicator();

                return;
            }

            var parameters = new NavigationParameters { { "station", closestStation } };

            // Setting the selection to null does not trigger SelectStation, because that branch
            // needs a non-null station.
            SelectedStation = null;
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
            // The closest station is returned to the caller the same way as a station picked by
            // hand.
            await navigationService.GoBackAsync(parameters, useModalNavigation: true);
        }

        /// <summary>
        /// Results arrive through setStations; the indicator callbacks bracket each search.
        /// </summary>
        private async void SetFilter()
        {
            // Runs on every FilterPhrase change, including when the phrase is cleared. Results go
            // through the Stations setter, so CellsCount is updated as well.
            await stationsCache.Search(FilterPhrase,
                showProgress: () =>
                {
                    progressService.ShowIndicatorWithDelay(Strings.Loading, 300);
                },
                hideProgress: () =>
                {
                    progressService.CancelShowIndicator();
                    progressService.HideIndicator();
                },
                setStations: (stations) =>
                {
                    Stations = stations;
                    Logger.Info($"Displayed {stations.SelectMany(x => x).Count()} search results");
                });
        }

        private void SelectStation()
        {
            // Called only when SelectedStation is non-null, so these null-conditional accesses
            // never see null here.
            analyticsService.LogEvent(AnalyticsEvents.SelectedStation, new Dictionary<string, string> { { AnalyticsParameters.Value, SelectedStation?.Name } });

            Logger.Info("Selected station with id " + SelectedStation?.Id);

            // The station is placed in the parameters before the selection is cleared on the next
            // line.
            var parameters = new NavigationParameters { { "station", SelectedStation } };

            // Clearing the selection lets the same station be picked again later. The change this
            // raises is ignored because the value is null.
            SelectedStation = null;
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
            navigationService.GoBackAsync(parameters, useModalNavigation: true);
        }
    }
}
