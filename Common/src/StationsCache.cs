/*
 * Keeps a time-limited in-memory copy of all stations from ISmogService, both as a flat list
 * (AllStations) and grouped by formatted city (AllStationsPages). It serves pages, search results
 * and the nearest station from that copy. GetFirstPage, GetStations and Search first call
 * RefreshCacheIfNeeded, and GetClosestStation does so once stations exist. RefreshCacheIfNeeded
 * reuses the download held in cacheTask for up to ten minutes; otherwise it starts a new one,
 * which also tries for a GPS fix and fills in distances. All grouping and ordering goes through
 * Group, and SortByLocation writes distances from CachedLocation before grouping. GetAllData
 * patches fresh readings into the cached entries instead of forcing a full refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Models;
using Newtonsoft.Json;
using Plugin.Geolocator;
using ObtaRen.Utils;

namespace Common
{
    public class StationsCache : IStationsCache
    {
        /// <summary>
        /// Maximum cache age in minutes, compared with TotalMinutes in RefreshCacheIfNeeded.
        /// </summary>
        private const int CacheTimeout = 10;
        /// <summary>
        /// Counts groups, not stations, per page.
        /// </summary>
        private const int PageSize = 50;
        /// <summary>
        /// Caps the summed station count of search results; Search also uses it as its pause in
        /// milliseconds.
        /// </summary>
        private const int MaximumSearchResults = 500;

        /// <summary>
        /// Start of the last download; MinValue means nothing counts as fresh.
        /// </summary>
        private DateTime cacheTime = DateTime.MinValue;
        /// <summary>
        /// Starts as a finished task with empty lists, so the first refresh finds no stations and
        /// downloads.
        /// </summary>
        private Task<(List<Station> allStations, GroupedStations groupedStations)> cacheTask = Task.FromResult((new List<Station>(), new GroupedStations()));

        /// <summary>
        /// Latest phrase given to Search; a delayed call compares against it to learn whether it
        /// was superseded.
        /// </summary>
        private string filterPhrase;
        private readonly ISmogService smogService;

        public List<Station> AllStations { get; private set; } = new List<Station>();
        public GroupedStations AllStationsPages { get; private set; } = new GroupedStations();
        public StationsCache(ISmogService smogService)
        {
            this.smogService = smogService;
        }

        /// <summary>
        /// Last GPS fix. It stays null until a fix succeeds, and distances are filled in only after
        /// that.
        /// </summary>
        public Coordinates CachedLocation { get; private set; }
        /// <summary>
        /// Receives the download time in seconds after each successful full download.
        /// </summary>
        public Action<double> OnLoadedStations { get; set; }

        /// <summary>
        /// Reads a station stored as an embedded JSON resource; a missing resource or bad JSON is
        /// logged and yields null.
        /// </summary>
        public StationAllData GetDefaultStation()
        {
            try
            {
                var assembly = typeof(StationsCache).GetTypeInfo().Assembly;
                const string resourceName = "Common.Resources.DefaultStation.json";

                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<StationAllData>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get default station", ex);
                return null;
            }
        }

        // Load station page
        public GroupedStations LoadNextPage(GroupedStations currentStations)
        {
            if (AllStationsPages == null || !AllStationsPages.Any())
                return currentStations;

            if (currentStations.Count == AllStationsPages.Count)
                return currentStations;

            return new GroupedStations(AllStationsPages.Take(currentStations.Count + PageSize));
        }

        public async Task<GroupedStations> GetFirstPage()
        {
            await RefreshCacheIfNeeded();
            // Recomputes distances and regroups all stations rather than reusing AllStationsPages,
            // then takes the first PageSize groups.
            return new GroupedStations(SortByLocation(AllStations).Take(PageSize));
        }

        public async Task<GroupedStations> GetStations()
        {
            await RefreshCacheIfNeeded();
            return new GroupedStations(AllStationsPages.Take(PageSize));
        }

        public async Task<Station> GetClosestStation()
        {
            // Before anything is cached, the service picks the station itself and the full
            // download is skipped.
            if (AllStations.Count == 0)
                return await smogService.GetClosestStation();

            await RefreshCacheIfNeeded();
            // Tries for a fresh fix and regroups by distance; if that fails, the cached groups and
            // their last distances decide.
            var stations = await GetGpsLocationAndSort(AllStationsPages);
            return stations?.SelectMany(x => x).OrderBy(x => x.Distance).FirstOrDefault();
        }

        public async Task<StationAllData> GetAllData(Station station)
        {
            var result = await smogService.GetAllData(station);
            UpdateInCache(result);
            return result;
        }

        public async Task Search(string filterPhrase, Action showProgress, Action hideProgress, Action<GroupedStations> setStations)
        {
            // A newer call overwrites filterPhrase during the pause below, so this call then sees
            // the change and drops out.
            this.filterPhrase = filterPhrase;
            var currentPhrase = this.filterPhrase;
            await Task.Delay(MaximumSearchResults);

            // Also ignores phrases of one or two non-blank characters; a null or blank phrase goes
            // on to the clear branch.
            if (this.filterPhrase != currentPhrase || currentPhrase?.Trim().Length > 0 && currentPhrase?.Trim().Length <= 2)
                return;

            if (!string.IsNullOrWhiteSpace(currentPhrase))
            {
                Logger.Info("Waiting for stations before search...");
                showProgress();
                // Makes sure the cache is loaded or refreshed before AllStations is filtered.
                await GetStations();
                hideProgress();

                Logger.Info($"Searching {currentPhrase.Length} characters phrase");
                // Names and city texts get the same lowercasing and diacritic removal as the
                // phrase, so unaccented input still matches. In the city text ", " becomes a
                // space, and a missing city reads as "-".
                var phrase = currentPhrase.Trim().ToLower().RemoveDiacritics();
                var searchResult = AllStations
                    .Where(x => (x.Name.ToLower().RemoveDiacritics().Contains(phrase) ||
                                 ((x.FormattedCity?.Replace(", ", " ") ?? "-").ToLower().RemoveDiacritics().Contains(phrase))))
                    .ToList();

                Logger.Info($"Found {searchResult.Count} search results");

                // Running total for TakeWhile: groups of 300, 150 and 100 stations give 300, 450
                // and 550, so only the first two are kept and every later group is dropped.
                var sum = 0;

                // Group gets the raw phrase and normalises it itself to rank cities that start
                // with it first.
                var resultGroups = new GroupedStations(Group(searchResult, currentPhrase)
                                    .TakeWhile(x =>
                                    {
                                        sum += x.Count;
                                        return sum <= MaximumSearchResults;
                                    }));

                setStations(resultGroups);
            }
            else
            {
                Logger.Info("Search cleared");
                setStations(await GetStations());
            }
        }

        /// <summary>
        /// Patches readings in AllStations and in the first group of AllStationsPages holding that
        /// id; uncached stations are ignored and errors are only logged.
        /// </summary>
        private void UpdateInCache(StationAllData station)
        {
            if (station == null)
                return;

            try
            {
                var cachedStationIndex = AllStations.FindIndex(x => x.Id == station.StationId);
                if (cachedStationIndex != -1)
                {
                    AllStations[cachedStationIndex].Timestamp = station.Timestamp;
                    AllStations[cachedStationIndex].AirQualityIndex = station.AirQualityIndex;
                    AllStations[cachedStationIndex].AirQualityIndexes = station.AirQualityIndexes;
                    // PM10 and PM2.5 come from the Data entries with those exact names and are
                    // null when absent.
                    AllStations[cachedStationIndex].PM10 = station.Data?.FirstOrDefault(x => x.Name == "PM10")?.Value;
                    AllStations[cachedStationIndex].PM25 = station.Data?.FirstOrDefault(x => x.Name == "PM2.5")?.Value;
                }

                var cachedStationsWithGroup = AllStationsPages.FirstOrDefault(x => x.Any(y => y.Id == station.StationId));
                if (cachedStationsWithGroup != null)
                {
                    var cachedStationInGroup = cachedStationsWithGroup.FirstOrDefault(x => x.Id == station.StationId);
                    if (cachedStationInGroup != null)
                    {
                        cachedStationInGroup.Timestamp = station.Timestamp;
                        cachedStationInGroup.AirQualityIndex = station.AirQualityIndex;
                        cachedStationInGroup.AirQualityIndexes = station.AirQualityIndexes;
                        cachedStationInGroup.PM10 = station.Data?.FirstOrDefault(x => x.Name == "PM10")?.Value;
                        cachedStationInGroup.PM25 = station.Data?.FirstOrDefault(x => x.Name == "PM2.5")?.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not update cache record", ex);
            }
        }

        private async Task RefreshCacheIfNeeded()
        {
            // Awaiting the current task first makes a call that arrives mid-download wait for that
            // download instead of starting another. Because cacheTime was set when the download
            // began, the age check then passes.
            var (stations, _) = await cacheTask;

            if (stations?.Count > 0)
            {
                // A download started 9 minutes ago is reused; one started 11 minutes ago is
                // replaced.
                if ((DateTime.Now - cacheTime).TotalMinutes <= CacheTimeout)
                {
                    Logger.Info($"Loaded {stations.Count} stations from cache");
                    return;
                }
            }

            Logger.Info("Downloading all stations...");
            // Stamped before the download starts, so later callers await this task as fresh.
            cacheTime = DateTime.Now;
            cacheTask = Task.Run(async () =>
            {
                // The awaits below may resume on another pool thread, so the one raised is kept; a
                // pool thread that has ended meanwhile needs no reset (and would throw).
                var thread = Thread.CurrentThread;
                try
                {
                    var sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    // Raises the worker thread's priority for the download; finally lowers it
                    // again.
                    thread.Priority = ThreadPriority.Highest;
                    var allStations = await smogService.GetStations();

                    // Nulls here make the caller below treat the attempt as a failed refresh.
                    if (allStations == null || !allStations.Any())
                        return (null, null);

                    // Groups using distances from any earlier fix, then tries for a fresh fix and
                    // regroups if one arrives.
                    var sortedStations = SortByLocation(allStations);
                    sortedStations = await GetGpsLocationAndSort(sortedStations);

                    sw.Stop();
                    Logger.Info($"Get stations took {sw.Elapsed.TotalSeconds:F2}s");
                    OnLoadedStations?.Invoke(sw.Elapsed.TotalSeconds);
                    return (allStations, sortedStations);
                }
                finally
                {
                    if (thread.IsAlive)
                        thread.Priority = ThreadPriority.Normal;
                }
            });

            GroupedStations groupedStations;
            (stations, groupedStations) = await cacheTask;

            if (stations == null || !stations.Any())
            {
                // Keeps the failed attempt from counting as fresh; the previously cached stations
                // stay in place.
                cacheTime = DateTime.MinValue;
                Logger.Error("Did not update cache - service returned no stations");
                return;
            }

            // Both views are replaced only after a successful download.
            AllStations = stations;
            AllStationsPages = groupedStations;
            Logger.Info($"Refreshed cache with {stations.Count} stations");
        }

        private GroupedStations SortByLocation(List<Station> stations)
        {
            // Without a fix, distances stay as they are and the stations are only grouped.
            if (CachedLocation == null)
                return Group(stations);

            foreach (var item in stations)
            {
                var coordinates = new Coordinates(item.Latitude, item.Longitude);
                // Written onto the Station objects themselves, so every list holding them sees the
                // new value; 12.345 km becomes 12.3 and reads "12.3 km".
                item.Distance = Math.Round(CachedLocation.DistanceTo(coordinates, UnitOfLength.Kilometers), 1);
                item.DistanceFormatted = $"{item.Distance} km";
            }

            return Group(stations);
        }

        private async Task<GroupedStations> GetGpsLocationAndSort(GroupedStations stations)
        {
            try
            {
                // A 1000-metre accuracy and a five-second limit keep the fix quick. No fix, or any
                // caught error, returns the input unchanged and leaves CachedLocation as it was.
                CrossGeolocator.Current.DesiredAccuracy = 1000;
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(5));
                if (position == null)
                    return stations;

                CachedLocation = new Coordinates(position.Latitude, position.Longitude);
                // Flattens the groups and regroups them with distances from the new fix.
                return SortByLocation(stations?.SelectMany(x => x).ToList());
            }
            catch (TimeoutException)
            {
                Logger.Error("Timeout");
            }
            catch (TaskCanceledException)
            {
                Logger.Error("Task canceled");
            }
            catch (Plugin.Geolocator.Abstractions.GeolocationException ex)
            {
                Logger.Info($"GPS error = {ex.Error}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting location", ex, false);
            }

            return stations;
        }

        /// <summary>
        /// Ranks a city key for search. A key that does not start with the phrase gets 100;
        /// otherwise the rank is the length left after removing every occurrence of the phrase. For
        /// example, "krakow" with "kra" gives 3, so closer prefix matches sort first.
        /// </summary>
        private static int OrderBySearchPhrase(string cityName, string searchPhrase)
        {
            // Only the city is normalised here, because the caller passes an already normalised
            // phrase.
            cityName = cityName.ToLower().Trim().RemoveDiacritics();

            if (!cityName.StartsWith(searchPhrase, StringComparison.CurrentCulture))
                return 100;

            return cityName.Replace(searchPhrase, "").Length;
        }

        private GroupedStations Group(List<Station> stations, string searchPhrase = null)
        {
            var groups = new GroupedStations();

            if (stations == null)
                return groups;

            // Stations without a FormattedCity share one group keyed "-".
            var grouped = stations.GroupBy(x => x.FormattedCity ?? "-");

            // Without a phrase, groups are ordered by their nearest station, then by the first
            // station's country and city name.
            if (string.IsNullOrWhiteSpace(searchPhrase))
                grouped = grouped
                    .OrderBy(x => x.Min(y => y.Distance))
                    .ThenBy(x => x.FirstOrDefault()?.Country)
                    .ThenBy(x => x.FirstOrDefault()?.City.Name);
            else
            {
                var phrase = searchPhrase.Trim().ToLower().RemoveDiacritics();

                // With a phrase, the prefix rank comes before distance.
                grouped = grouped
                    .OrderBy(x => OrderBySearchPhrase(x.Key, phrase))
                    .ThenBy(x => x.Min(y => y.Distance))
                    .ThenBy(x => x.FirstOrDefault()?.Country)
                    .ThenBy(x => x.FirstOrDefault()?.City.Name);
            }

            foreach (var item in grouped)
            {
                // Within each group, the nearest station comes first, and ties are broken by
                // FormattedStreetOrName.
                groups.Add(new Group<Station>(item.Key, item
                    .OrderBy(x => x.Distance)
                    .ThenBy(x => x.FormattedStreetOrName)));
            }

            return groups;
        }
    }
}
