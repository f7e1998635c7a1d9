using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.AirQuality;
using Common.Models;
using ObtaRen.Utils;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Plugin.KeyChain;
using Xunit;

namespace Common.Tests
{
    [Collection("Device")]
    public class LibraryRulesTests
    {
        class NoAnalytics : IAnalyticsService
        {
            public void LogNavigation(string screenName) { }
            public void LogEvent(string eventId) { }
            public void LogEvent(string eventId, string paramName, string value) { }
            public void LogEvent(string eventId, IDictionary<string, string> parameters) { }
        }

        class AcceptAll : IInAppBillingVerifyPurchase
        {
            public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null) => Task.FromResult(true);
        }

        class FixedStations : ISmogService
        {
            public List<Station> Stations = new List<Station>();
            /// <summary>
            /// Each call hands out a new list copied from Stations as they stand at that moment.
            /// </summary>
            public Task<List<Station>> GetStations() => Task.FromResult(Stations.ToList());
            /// <summary>
            /// Only GetStations answers and every other member throws NotImplementedException, so
            /// these tests pass only while the code they drive never calls those members.
            /// </summary>
            public Task<VersionDto> CheckVersion() => throw new NotImplementedException();
            public Task<bool> SendLogs(string fileName, string logs) => throw new NotImplementedException();
            public Task<StationAllData> GetAllData(Station station) => throw new NotImplementedException();
            public Task<Station> GetClosestStation() => throw new NotImplementedException();
            public Task<bool> RegisterDevice(DeviceEntry deviceEntry) => throw new NotImplementedException();
            public Task<bool> UnregisterDevice(string deviceId) => throw new NotImplementedException();
            public Task<bool> ValidateReceipt(string receipt, string token, bool isAndroid) => throw new NotImplementedException();
        }

        /// <summary>
        /// Name repeats the id, and the city name and country make the group titles checked below,
        /// such as "Kraków, PL".
        /// </summary>
        static Station At(string id, string city, string country, double lat, double lon, string street = null) =>
            new Station { Id = id, Name = id, City = new City { Name = city }, Country = country, Latitude = lat, Longitude = lon, Street = street };

        [Fact]
        public void SettingsSurviveARestartThroughTheFileSystem()
        {
            // Settings outlast the process on disk, so a new GUID keeps this key apart from
            // anything left by earlier runs.
            var key = "test-" + Guid.NewGuid();
            new SettingsService(new FileSystem()).SetSetting(key, new List<int?> { 1, null });

            // A new instance can only get the value by reading the file back, and the null element
            // inside the list has to survive that round trip.
            var reloaded = new SettingsService(new FileSystem());
            Assert.Equal(new List<int?> { 1, null }, reloaded.GetSetting<List<int?>>(key));
            // Once null is stored, a third instance returns the default it is given, so the key no
            // longer reads back as stored.
            reloaded.SetSetting<string>(key, null);
            Assert.Equal("gone", new SettingsService(new FileSystem()).GetSetting(key, "gone"));
        }

        [Fact]
        public async Task PremiumIsGrantedOnlyForAStorePurchase()
        {
            var keyChain = new KeyChainImplementation();
            var service = new InAppPurchaseService(new InAppBillingImplementation(), keyChain, new NoAnalytics(), new AcceptAll());

            Assert.False(service.IsPurchased(InAppProductId.PremiumPackage));
            await Assert.ThrowsAsync<InAppBillingPurchaseException>(() => service.PurchaseProduct(InAppProductId.PremiumPackage));
            Assert.False(await service.CheckSubscriptionAndUpdate());

            // A keychain entry with no store purchase behind it does not count: restoring returns
            // false and also removes the entry.
            keyChain.SetKey(nameof(InAppProductId.PremiumPackage), "stale");
            Assert.False(await service.RestorePurchase(InAppProductId.PremiumPackage));
            Assert.Null(keyChain.GetKey(nameof(InAppProductId.PremiumPackage)));

            // Once the store holds this product id, the same restore succeeds and the premium
            // state holds for both IsPurchased and the subscription check.
            InAppBillingImplementation.RecordPurchase("pl.obtaren.DailyAirQuality.premium");
            Assert.True(await service.RestorePurchase(InAppProductId.PremiumPackage));
            Assert.True(service.IsPurchased(InAppProductId.PremiumPackage));
            Assert.True(await service.CheckSubscriptionAndUpdate());
        }

        [Fact]
        public void IndexesTakeTheWorstRecentReadingOfEachScale()
        {
            // PM10 sits at exactly 75 minutes before now and still counts, while NO2 at 76 minutes
            // drops out; BC lies an hour ahead of now.
            const long now = 1_700_000_000;
            var readings = new List<StationSensorData>
            {
                new StationSensorData { Name = "PM2.5", Value = 30, Norm = WhoNorms.GetNorm("PM2.5"), Timestamp = now },
                new StationSensorData { Name = "PM10", Value = 45, Norm = WhoNorms.GetNorm("PM10"), Timestamp = now - 75 * 60 },
                new StationSensorData { Name = "NO2", Value = 400, Norm = WhoNorms.GetNorm("NO2"), Timestamp = now - 76 * 60 },
                new StationSensorData { Name = "BC", Value = 900, Norm = WhoNorms.GetNorm("BC"), Timestamp = now + 3600 },
            };
            var station = new Station();

            AirQualityIndexes.SetIndexes(station, readings);

            // The station's time is now, not BC's later timestamp.
            Assert.Equal(now, station.Timestamp);
            // On the first scale PM10 gives only 2 (see the last assertion), and NO2 and BC are
            // left out, so PM2.5 must be the reading that gives 3; the overall index here equals
            // that first-scale value.
            Assert.Equal(3, station.AirQualityIndex);
            // EU ignores BC and NO2 is past the 75 minutes; IxreTix counts BC's time but it has no norm.
            Assert.Equal(new List<int?> { 3, 2 }, station.AirQualityIndexes);
            // Per reading: PM2.5 gives 2 on the second scale and PM10 gives 2 on the first, which
            // explains the 3 and 2 above.
            Assert.Equal(2, AirQualityIndexes.GetIndex(1, readings[0]));
            Assert.Equal(2, AirQualityIndexes.GetIndex(0, readings[1]));
        }

        [Fact]
        public async Task StationsAreGroupedByCityNearestFirstAndPaged()
        {
            // The device stands about a kilometre from the Kraków stations, so Kraków comes first,
            // then Łódź and Warszawa.
            Environment.SetEnvironmentVariable("IXRETIX_GPS", "50.06,19.94");
            var smog = new FixedStations();
            smog.Stations.Add(At("w1", "Warszawa", "PL", 52.23, 21.01, "ul. Marszałkowska"));
            smog.Stations.Add(At("k2", "Kraków", "PL", 50.07, 19.95, "Zielona"));
            smog.Stations.Add(At("k1", "Kraków", "PL", 50.07, 19.95, "Aleje"));
            smog.Stations.Add(At("l1", "Łódź", "PL", 51.76, 19.46));
            // One hundred distant stations, each in its own city, make 103 groups, more than two
            // pages of 50.
            for (var i = 0; i < 100; i++)
                smog.Stations.Add(At("far" + i, "Far" + i, "XX", -40, i));
            var cache = new StationsCache(smog);

            var first = await cache.GetStations();

            Assert.Equal(50, first.Count);
            Assert.Equal(new[] { "Kraków, PL", "Łódź, PL", "Warszawa, PL" }, first.Take(3).Select(x => x.Title));
            // Both Kraków stations stand at the same point, yet k1 comes before k2 even though k2
            // was added first.
            Assert.Equal(new[] { "k1", "k2" }, first[0].Select(x => x.Id));
            // From 50.06,19.94 to 50.07,19.95 is 0.01° of latitude, about 1.11 km, and 0.01° of
            // longitude at cos 50° × 111 km, about 0.71 km; together that is about 1.32 km, shown
            // as "1.3 km".
            Assert.Equal("1.3 km", first[0][0].DistanceFormatted);
            // Each call adds 50 groups, so 50 becomes 100 and then 150, which is cut to the 103
            // there are; a further call returns the same list object.
            var second = cache.LoadNextPage(first);
            Assert.Equal(100, second.Count);
            var last = cache.LoadNextPage(cache.LoadNextPage(second));
            Assert.Equal(103, last.Count);
            Assert.Same(last, cache.LoadNextPage(last));
            Assert.Equal("k1", (await cache.GetClosestStation()).Id);

            // A station where the device stands is 0 km away.
            smog.Stations.Add(At("here", "Kraków", "PL", 50.06, 19.94));
            // This reads through a new cache built after the station was added; the new station
            // leads the first group.
            Assert.Equal("0 km", (await new StationsCache(smog).GetStations())[0][0].DistanceFormatted);
        }

        [Fact]
        public async Task SearchIgnoresShortPhrasesAndDiacritics()
        {
            var smog = new FixedStations();
            smog.Stations.Add(At("l1", "Łódź", "PL", 51.76, 19.46));
            smog.Stations.Add(At("s1", "Stary Łódź", "PL", 51.0, 19.0));
            smog.Stations.Add(At("w1", "Warszawa", "PL", 52.23, 21.01));
            var cache = new StationsCache(smog);
            GroupedStations found = null;
            var progress = 0;

            // "lo" is too short to search, so the result callback never runs and found stays null.
            await cache.Search("lo", () => progress++, () => progress--, x => found = x);
            Assert.Null(found);

            // Surrounding spaces, case and diacritics are ignored, and the phrase matches inside a
            // name as well, so "Stary Łódź" is found too; progress back at 0 means each start
            // callback was matched by an end callback.
            await cache.Search(" LODZ ", () => progress++, () => progress--, x => found = x);
            Assert.Equal(0, progress);
            Assert.Equal(new[] { "Łódź, PL", "Stary Łódź, PL" }, found.Select(x => x.Title));

            // An empty phrase gives all three groups, and null progress callbacks are accepted.
            await cache.Search("", null, null, x => found = x);
            Assert.Equal(3, found.Count);
        }
    }
}
