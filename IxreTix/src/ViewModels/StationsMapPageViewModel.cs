/*
 * Shows stations as map pins and returns the one the user taps to the previous page.
 * OnNavigatingTo turns the passed station list into pins coloured by current air quality. A change
 * to SelectedStation, caught in the OnPropertyChanged override, runs SelectStation, which logs the
 * choice, turns off GPS-based detection and navigates back with the station as a parameter. The
 * optional fromStationsList flag decides whether going back resets the status bar to black.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Models;
using Prism.Navigation;
using IxreTix.Helpers;
using IxreTix.Models;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;
using Position = Xamarin.Forms.Maps.Position;

namespace IxreTix.ViewModels
{
    public class StationsMapPageViewModel : ViewModelBase
    {
        private readonly ISettingsService settingsService;
        private SafeDelegateCommand _backCommand;
        private List<Station> _stations;
        private List<PinData> _pins;
        private Station _selectedStation;
        /// <summary>
        /// False unless the caller passes fromStationsList as true.
        /// </summary>
        private bool fromStationsList;

        public StationsMapPageViewModel(INavigationService navigationService, ISettingsService settingsService) : base(navigationService)
        {
            this.settingsService = settingsService;
            BackCommand = new SafeDelegateCommand(OnGoBack);
        }

        public SafeDelegateCommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                {
                    return;
                }

                _backCommand = value;
                OnPropertyChanged();
            }
        }

        public List<Station> Stations
        {
            get => _stations;
            set
            {
                if (Equals(_stations, value))
                {
                    return;
                }

                _stations = value;
                OnPropertyChanged();
            }
        }

        public List<PinData> Pins
        {
            get => _pins;
            set
            {
                if (Equals(_pins, value))
                {
                    return;
                }

                _pins = value;
                OnPropertyChanged();
            }
        }

        public Station SelectedStation
        {
            get => _selectedStation;
            set
            {
                if (Equals(_selectedStation, value))
                {
                    return;
                }

                _selectedStation = value;
                OnPropertyChanged();
            }
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            MessagingCenter.Send<object>(this, NotificationsKey.WhiteStatusBar);
            // ContainsKey guards the optional flag, so callers that omit it get false instead of a
            // failed cast.
            fromStationsList = parameters.ContainsKey("fromStationsList") && (bool)parameters["fromStationsList"];
            Stations = parameters["stations"] as List<Station>;
            // Stations without a current index get AirQuality -1, while ColorHelper receives the
            // nullable index itself.
            Pins = Stations.Select(x => new PinData
            {
                Station = x,
                Position = new Position(x.Latitude, x.Longitude),
                Subtitle = $"{Strings.AirQualityMainPage}{x.CurrentAirQuality()}",
                AirQuality = x.CurrentAirQualityIndex() ?? -1,
                Color = ColorHelper.ColorForAirQuality(x.CurrentAirQualityIndex()),
            }).ToList();
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(SelectedStation))
            {
                SelectStation();
            }
        }

        private void OnGoBack()
        {
            // When the map was opened from the stations list, the status bar is left as it is.
            if (!fromStationsList)
            {
                MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
            }

            _ = navigationService.GoBackAsync(useModalNavigation: true);
        }

        private void SelectStation()
        {
            if (SelectedStation == null)
            {
                return;
            }

            analyticsService.LogEvent(AnalyticsEvents.SelectedStation, new Dictionary<string, string> { { AnalyticsParameters.Value, SelectedStation?.Name } });
            Logger.Info("Selected station with id " + SelectedStation?.Id);

            // Parameters are built before SelectedStation is cleared, because clearing it drops
            // the only reference held here.
            var parameters = new NavigationParameters
            {
                { "station", SelectedStation },
            };

            // Clearing re-enters SelectStation through the property change and stops at the null
            // check; it also lets the same pin be chosen again.
            SelectedStation = null;
            analyticsService.LogEvent(AnalyticsEvents.SelectedStationFromMap);
            // Choosing a station by hand stores false under GpsKey and broadcasts
            // GpsDetectionUpdated with false.
            settingsService.SetSetting(SettingsKey.GpsKey, false);
            MessagingCenter.Send<object, bool>(this, NotificationsKey.GpsDetectionUpdated, false);
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);

            _ = navigationService.GoBackAsync(parameters, useModalNavigation: true);
        }
    }
}
