/*
 * Builds a pollution ranking of cities, or of countries when the byCountry parameter is set, from
 * a station list passed in by the caller. OnNavigatingTo reads the parameters, restores the sort
 * direction saved for the current mode and calls PrepareRanking. PrepareRanking groups recent
 * stations, scores each group against the PM2.5 and PM10 norms, sorts, numbers and trims the list,
 * and finds the user's own entry. The reverse-sorting command flips the direction, saves it under
 * the same mode-specific key and rebuilds the list. The status bar is switched to white on arrival
 * and to black on leaving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using Prism.Navigation;
using IxreTix.Helpers;
using IxreTix.Models;
using IxreTix.Resources;
using IxreTix.Utils;
using ObtaRen.Utils;
using Xamarin.Forms;

namespace IxreTix.ViewModels
{
    public class RankingPageViewModel : ViewModelBase
    {
        private readonly ISettingsService settingsService;
        private SafeDelegateCommand _backCommand;
        private SafeDelegateCommand _reverseSortingCommand;
        private List<RankingItem> _ranking;
        private RankingItem _myRanking;
        private bool _rankingFromBest;
        private string _yourPlaceHeader;
        private double _pM25Norm;
        private double _pM10Norm;
        private List<Station> _allStations;
        private StationAllData _myStation;
        /// <summary>
        /// Chooses grouping by Country or by FormattedCity, the settings key for the sort
        /// direction, the header text, and how MyRanking is matched by title.
        /// </summary>
        private bool byCountry;
        /// <summary>
        /// Makes the low-data warning appear at most once per view model instance, however often
        /// the ranking is rebuilt.
        /// </summary>
        private bool alertShown;

        public RankingPageViewModel(INavigationService navigationService, ISettingsService settingsService) : base(navigationService)
        {
            BackCommand = new SafeDelegateCommand(OnGoBack);
            this.settingsService = settingsService;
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

        public SafeDelegateCommand ReverseSortingCommand
        {
            get => _reverseSortingCommand;
            set
            {
                if (Equals(_reverseSortingCommand, value))
                {
                    return;
                }

                _reverseSortingCommand = value;
                OnPropertyChanged();
            }
        }

        public List<RankingItem> Ranking
        {
            get => _ranking;
            set
            {
                if (Equals(_ranking, value))
                {
                    return;
                }

                _ranking = value;
                OnPropertyChanged();
            }
        }

        public RankingItem MyRanking
        {
            get => _myRanking;
            set
            {
                if (Equals(_myRanking, value))
                {
                    return;
                }

                _myRanking = value;
                OnPropertyChanged();
            }
        }

        public bool RankingFromBest
        {
            get => _rankingFromBest;
            set
            {
                if (_rankingFromBest == value)
                {
                    return;
                }

                _rankingFromBest = value;
                OnPropertyChanged();
            }
        }

        public string YourPlaceHeader
        {
            get => _yourPlaceHeader;
            set
            {
                if (string.Equals(_yourPlaceHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                _yourPlaceHeader = value;
                OnPropertyChanged();
            }
        }

        public double PM25Norm
        {
            get => _pM25Norm;
            set
            {
                if (_pM25Norm == value)
                {
                    return;
                }

                _pM25Norm = value;
                OnPropertyChanged();
            }
        }

        public double PM10Norm
        {
            get => _pM10Norm;
            set
            {
                if (_pM10Norm == value)
                {
                    return;
                }

                _pM10Norm = value;
                OnPropertyChanged();
            }
        }

        public List<Station> AllStations
        {
            get => _allStations;
            set
            {
                if (Equals(_allStations, value))
                {
                    return;
                }

                _allStations = value;
                OnPropertyChanged();
            }
        }

        public StationAllData MyStation
        {
            get => _myStation;
            set
            {
                if (Equals(_myStation, value))
                {
                    return;
                }

                _myStation = value;
                OnPropertyChanged();
            }
        }

        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            MessagingCenter.Send<object>(this, NotificationsKey.WhiteStatusBar);
            // These casts throw if a parameter is missing or of another type, so the caller must
            // supply byCountry, station, pm25Norm and pm10Norm.
            byCountry = (bool)parameters["byCountry"];
            // Created here rather than in the constructor because it depends on byCountry; the
            // lambda reads the field when it runs, after it has been set.
            ReverseSortingCommand = new SafeDelegateCommand(() =>
            {
                RankingFromBest = !RankingFromBest;
                Logger.Info($"Ranking changed - RankingFromBest={RankingFromBest}");
                settingsService.SetSetting(byCountry ? SettingsKey.CountryRankingFromBest : SettingsKey.RankingFromBest, RankingFromBest);
                PrepareRanking();
            });
            YourPlaceHeader = byCountry ? Strings.YourCountry : Strings.YourPlace;
            MyStation = (StationAllData)parameters["station"];
            // A value that is not a List<Station> becomes null here, and PrepareRanking then fails
            // when it filters AllStations.
            AllStations = parameters["stations"] as List<Station>;
            PM25Norm = (double)parameters["pm25Norm"];
            PM10Norm = (double)parameters["pm10Norm"];
            // Must be read before PrepareRanking, which reverses the order when this is true;
            // defaults to worst-first when nothing is saved.
            RankingFromBest = settingsService.GetSetting(byCountry ? SettingsKey.CountryRankingFromBest : SettingsKey.RankingFromBest, false);
            PrepareRanking();
        }

        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Both this and the back command send BlackStatusBar, so leaving through the back
            // command sends it twice.
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
        }

        private void OnGoBack()
        {
            _ = navigationService.GoBackAsync(useModalNavigation: true);
            MessagingCenter.Send<object>(this, NotificationsKey.BlackStatusBar);
        }

        private async void PrepareRanking()
        {
            var ranking = new List<RankingItem>();

            // Keeps stations that have a city name, at least one PM reading and a timestamp less
            // than 60 * 60 * 5 = 18000 before now, which is five hours when both values count
            // seconds.
            foreach (var group in AllStations.Where(x => !string.IsNullOrEmpty(x.City?.Name)
                                                         && (x.PM10 != null || x.PM25 != null)
                                                         && (((DateTime.Now.ToEpoch() - x.Timestamp) < (60 * 60 * 5)))).GroupBy(x => byCountry ? x.Country : x.FormattedCity))
            {
                var pm25 = group.Where(x => x.PM25 != null).Select(x => x.PM25.Value).ToList();
                var pm10 = group.Where(x => x.PM10 != null).Select(x => x.PM10.Value).ToList();

                // An empty list gives null, which falls back to 0 and scores that pollutant at 0%.
                var pm25Max = pm25.SafeMax(x => x) ?? 0;
                var pm10Max = pm10.SafeMax(x => x) ?? 0;

                // Percent of norm for the worst station in the group, e.g. a maximum of 37.5
                // against a norm of 25 gives 150.
                var pm25Percent = (int)Math.Round((pm25Max / PM25Norm) * 100);
                var pm10Percent = (int)Math.Round((pm10Max / PM10Norm) * 100);
                // The larger of the two reading counts, not a count of distinct stations: three
                // PM2.5 readings and two PM10 readings give 3.
                var stationsCount = Math.Max(pm25.Count, pm10.Count);
                var detailsText = Strings.OneStation;

                // Counts of 0 or 1 keep the single-station text, 2 to 4 use one format and 5 or
                // more use the other.
                if (stationsCount > 1 && stationsCount < 5)
                {
                    detailsText = string.Format(Strings.TwoToFourStationsFormat, stationsCount);
                }
                else if (stationsCount >= 5)
                {
                    detailsText = string.Format(Strings.OverFourStationsFormat, stationsCount);
                }

                // Text is null for a pollutant with no readings, while its percent of 0 still
                // takes part in sorting.
                ranking.Add(new RankingItem
                {
                    StationIds = group.Select(x => x.Id).ToArray(),
                    Title = group.Key,
                    PM25Percent = pm25Percent,
                    PM10Percent = pm10Percent,
                    PM25Text = pm25.Any() ? $"PM2.5: {pm25Percent}%" : null,
                    PM10Text = pm10.Any() ? $"PM10: {pm10Percent}%" : null,
                    PM25Color = ColorHelper.SensorToColor("PM2.5", pm25Max, PM25Norm),
                    PM10Color = ColorHelper.SensorToColor("PM10", pm10Max, PM10Norm),
                    DetailsText = detailsText,
                });
            }

            // Drops groups whose worse pollutant is at 2000% of norm or more, then sorts worst
            // first by the worse percent and breaks ties by the other, e.g. (150, 80) ranks above
            // (150, 40).
            ranking = ranking.Where(x => Math.Max(x.PM10Percent, x.PM25Percent) < 2000)
                             .OrderByDescending(x => Math.Max(x.PM10Percent, x.PM25Percent))
                             .ThenByDescending(x => Math.Min(x.PM10Percent, x.PM25Percent))
                             .ToList();

            if (RankingFromBest)
            {
                // Reversing the worst-first list puts the cleanest group first.
                ranking = ranking.AsEnumerable().Reverse().ToList();
            }

            var position = 1;
            // Positions are assigned after the direction is applied, so they count from the top of
            // the shown order as "1.", "2." and so on.
            ranking.ForEach(x => x.RankPosition = $"{position++}.");

            // Matches first by the user's station id among each group's ids, then by group title
            // against the station's country or formatted city; it searches the full list, so the
            // user's entry can have a position past 100.
            MyRanking = ranking.FirstOrDefault(x => x.StationIds.Contains(MyStation?.StationId)) ?? ranking.FirstOrDefault(x => byCountry ? x.Title == MyStation?.Station?.Country : x.Title == MyStation?.Station?.FormattedCity);
            // Only the first 100 entries are shown.
            Ranking = ranking.Take(100).ToList();

            // With fewer than 10 entries a warning appears once, after a one-second delay; the
            // method is async void, so callers do not wait for it.
            if (!alertShown && Ranking.Count < 10)
            {
                alertShown = true;
                await Task.Delay(1000);
                await Alerts.ShowWarning(Strings.TemporaryNotEnoughData);
            }
        }
    }
}
