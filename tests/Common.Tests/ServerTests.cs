// The app's service and station cache against the replacement server started in-process on a free loopback port.
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Common.Tests
{
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server take a free port, and Urls then holds the address it actually
        /// got.
        /// </summary>
        readonly WebApplication server = Server.ServerApp.Start(0);

        public ServerFixture()
        {
            // xUnit builds the class fixture before the test class, so these variables are set
            // before its OpenAirQualityService is created.
            Environment.SetEnvironmentVariable("IXRETIX_SERVER", server.Urls.First());
            Environment.SetEnvironmentVariable("IXRETIX_GPS", "50.06,19.94");
        }

        public void Dispose() => server.StopAsync().Wait();
    }

    [Collection("Device")]
    public class ServerTests : IClassFixture<ServerFixture>
    {
        readonly OpenAirQualityService service = new OpenAirQualityService();

        /// <summary>
        /// The fixture is taken only so that it exists; nothing is read from it.
        /// </summary>
        public ServerTests(ServerFixture fixture) { }

        [Fact]
        public async Task GetAllDataBuildsReadingsAndIndexes()
        {
            var cache = new StationsCache(service);
            var station = cache.GetDefaultStation().Station;

            var data = await cache.GetAllData(station);

            Assert.Equal(new[] { "PM2.5", "PM10", "CO", "O3", "NO2", "SO2" }, data.Data.Select(x => x.Name));
            Assert.Equal(25, data.Data[0].Norm);
            // The test accepts either 96 or 97 readings for the first sensor.
            Assert.InRange(data.Data[0].AllReadings.Count, 96, 97);
            Assert.InRange(DateTime.UtcNow.ToEpoch() - data.Timestamp, 0, 3600);
            Assert.All(data.AirQualityIndexes, x => Assert.InRange(x.Value, 0, 5));
            Assert.Equal(data.Data[0].Value, station.PM25);
        }

        [Fact]
        public async Task UnknownStationGivesNoData()
        {
            var data = await service.GetAllData(new Station { Id = "nowhere" });

            Assert.Empty(data.Data);
            // With no data, the index is -1 rather than 0.
            Assert.Equal(-1, data.AirQualityIndex);
        }
    }
}
