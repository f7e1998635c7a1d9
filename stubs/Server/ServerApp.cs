// Stand-in for the air-quality API, the app's backend and the station-list file (none reachable here): answers on
// 127.0.0.1 from the stations and base levels in data.json, with hourly readings made up from them since 5 days before start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;
using Common.AirQuality;
using Common.Models;
using Common.Models.OpenAirQuality;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ProtoBuf;

namespace Server
{
    public static class ServerApp
    {
        // The device registrations the last started server holds, by push token (for tests).
        public static IReadOnlyDictionary<string, DeviceEntry> Devices { get; private set; }

        class StationData
        {
            public Station Station { get; set; }
            public Dictionary<string, double> Levels { get; set; }
        }

        class ServerData
        {
            public string Source { get; set; }
            public List<StationData> Stations { get; set; }
        }

        public static WebApplication Start(int port)
        {
            var app = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory }).Build();
            app.Urls.Add($"http://127.0.0.1:{port}");

            var data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var version = app.Configuration.GetSection("Version").Get<VersionDto>();
            var now = DateTime.UtcNow;
            var firstHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).AddDays(-5);
            var devices = new ConcurrentDictionary<string, DeviceEntry>();
            Devices = devices;
            var logsFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IxreTixServer")).FullName;
            var json = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Ignore };

            // Newest first: one reading per parameter each full hour, its base level varied by a daily sine.
            IEnumerable<MeasurementDto> Readings(StationData station, DateTime from, DateTime to)
            {
                var last = firstHour.AddHours(Math.Floor((new[] { to, DateTime.UtcNow }.Min() - firstHour).TotalHours));
                for (var time = last; time >= from && time >= firstHour; time = time.AddHours(-1))
                    foreach (var (parameter, level) in station.Levels)
                        yield return new MeasurementDto
                        {
                            Parameter = parameter,
                            Date = new DateDto { UTC = time, Local = time.ToLocalTime() },
                            Value = Math.Round(level * (1 + 0.3 * Math.Sin(time.Hour * Math.PI / 12)), 1),
                            Unit = "µg/m³"
                        };
            }

            DateTime ParseDate(string text, DateTime fallback) =>
                DateTime.TryParseExact(text, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ? date : fallback;

            // Only one page is served here: no page parameter is read and Meta.Page is always 1,
            // unlike the OpenAQ measurements API, which pages through its results.
            app.MapGet("/v1/measurements", (string location, int? limit, string date_from, string date_to) =>
            {
                var size = limit ?? 100;
                var station = data.Stations.FirstOrDefault(x => x.Station.Id == location);
                var rows = station == null ? new List<MeasurementDto>() : Readings(station, ParseDate(date_from, DateTime.MinValue), ParseDate(date_to, DateTime.MaxValue)).ToList();
                var page = new PageDto<MeasurementDto>
                {
                    Meta = new MetaDto { Page = 1, Limit = size, Found = rows.Count },
                    Results = rows.Take(size).ToList()
                };
                return Results.Text(JsonConvert.SerializeObject(page, json), "application/json");
            });

            app.MapPost("/daily-air-quality/action", async (HttpRequest request) =>
            {
                var dto = JsonConvert.DeserializeObject<RequestDto>(await new StreamReader(request.Body).ReadToEndAsync());
                var entry = dto?.DeviceEntry;
                var response = new ResponseDto();
                switch (dto?.Action)
                {
                    case "version":
                        response.Version = version;
                        response.Success = true;
                        break;
                    case "uploadLogs":
                        response.Success = !string.IsNullOrWhiteSpace(dto.FileName);
                        if (response.Success)
                            await File.WriteAllTextAsync(Path.Combine(logsFolder, Path.GetFileName(dto.FileName)), dto.Data ?? "");
                        break;
                    case "registerDevice":
                        response.Success = entry?.DeviceId != null && data.Stations.Any(x => x.Station.Id == entry.StationId)
                            && new[] { entry.FirstAlert, entry.SecondAlert, entry.ThirdAlert }.All(x => x == null || x.Hour is >= 0 and <= 23 && x.Minute is >= 0 and <= 59);
                        if (response.Success)
                            devices[entry.DeviceId] = entry;
                        else
                            response.ErrorMessage = "Unknown station or alert time out of range";
                        break;
                    case "unregisterDevice":
                        response.Success = entry?.DeviceId != null && devices.TryRemove(entry.DeviceId, out _);
                        break;
                    case "validateGoogleReceipt":
                    case "validateAppleReceipt":
                        response.ErrorMessage = "No purchase recorded";
                        break;
                    default:
                        response.ErrorMessage = $"Unknown action: {dto?.Action}";
                        break;
                }
                return Results.Text(JsonConvert.SerializeObject(response), "application/json");
            });

            app.MapGet("/temp.dat", () =>
            {
                foreach (var item in data.Stations)
                {
                    var latest = Readings(item, DateTime.MinValue, DateTime.MaxValue).Take(item.Levels.Count).ToList();
                    var readings = latest.Select(x => new StationSensorData
                    {
                        Name = x.GetName(),
                        FullName = x.GetFullName(),
                        Norm = WhoNorms.GetNorm(x.GetName()),
                        Value = x.GetValue(),
                        Timestamp = x.Date.UTC.ToEpoch()
                    }).ToList();
                    item.Station.Sensors = new StationDto { Measurements = latest }.GetSensors();
                    item.Station.OpenAirQualitySourceName = data.Source;
                    item.Station.PM25 = readings.FirstOrDefault(x => x.Name == "PM2.5")?.Value;
                    item.Station.PM10 = readings.FirstOrDefault(x => x.Name == "PM10")?.Value;
                    AirQualityIndexes.SetIndexes(item.Station, readings);
                }
                var stream = new MemoryStream();
                Serializer.Serialize(stream, data.Stations.Select(x => x.Station).ToList());
                return Results.Bytes(stream.ToArray(), "application/octet-stream");
            });

            app.Start();
            return app;
        }
    }
}
