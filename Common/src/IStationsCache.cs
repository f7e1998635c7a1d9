/*
 * Holds station lists and the last cached location, and serves paged groups of stations, full
 * station data and a default station. Search reports progress through the show and hide callbacks
 * and passes its result to setStations. OnLoadedStations is a settable callback that takes a
 * double.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Models;
using ObtaRen.Utils;

namespace Common
{
    public interface IStationsCache
    {
        Task<GroupedStations> GetFirstPage();
        Task<GroupedStations> GetStations();
        Task<Station> GetClosestStation();
        Task<StationAllData> GetAllData(Station station);

        Task Search(string filterPhrase, Action showProgress, Action hideProgress,
            Action<GroupedStations> setStations);

        GroupedStations LoadNextPage(GroupedStations currentStations);
        Coordinates CachedLocation { get; }
        GroupedStations AllStationsPages { get; }
        List<Station> AllStations { get; }
        Action<double> OnLoadedStations { get; set; }
        StationAllData GetDefaultStation();
    }
}
