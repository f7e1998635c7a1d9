/*
 * Client for three remote endpoints that share one HttpClient with a 30-second timeout: a JSON
 * action API reached by POST for logs, version, device registration and receipt checks; a paged
 * measurements API reached by GET; and a protobuf-encoded station list. The three request helpers
 * log failures and return null or an empty list rather than throwing, so callers must test the
 * result. GetAllData turns four days of measurements into per-sensor series and writes the latest
 * values back onto the given station. GetClosestStation pairs a GPS fix with the station list.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Common.AirQuality;
using Common.Models;
using Common.Models.OpenAirQuality;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using ProtoBuf;
using ObtaRen.Utils;

namespace Common
{
    public class OpenAirQualityService : ISmogService
    {
        private const string ApiUrl = "https://api.openaq.org/v1/";
        private const string AppApiUrl = "https://app-api.example/daily-air-quality/action";
        private const string TempFileUrl = "https://stations-storage.example/temp.dat";

        // The setting IXRETIX_SERVER (an origin such as http://127.0.0.1:5080), when set, replaces
        // the scheme and host of each address above, keeping its path.
        private static string FromSetting(string url)
        {
            var server = Environment.GetEnvironmentVariable("IXRETIX_SERVER");
            // Trimming the trailing slash avoids a double slash, because AbsolutePath always
            // starts with one. Without it, a setting ending in a slash followed by /temp.dat would
            // give two slashes in a row.
            return string.IsNullOrWhiteSpace(server) ? url : server.TrimEnd('/') + new Uri(url).AbsolutePath;
        }

        /// <summary>
        /// One instance serves every request. The constructor sets its timeout and Accept-Charset
        /// header because HttpClient rejects a Timeout change once it has sent a request.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient();

        public OpenAirQualityService()
        {
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            httpClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
        }

        public async Task<bool> SendLogs(string fileName, string logs)
        {
            var request = new RequestDto
            {
                Action = "uploadLogs",
                Data = logs,
                FileName = fileName
            };

            var response = await GetResponseFromAppApi(request);
            // A null response, from either a transport failure or a parse failure, and an explicit
            // Success of false both come back as false.
            return response?.Success == true;
        }

        public async Task<VersionDto> CheckVersion()
        {
            var request = new RequestDto
            {
                Action = "version"
            };

            var response = await GetResponseFromAppApi(request);
            return response?.Version;
        }

        public async Task<bool> RegisterDevice(DeviceEntry deviceEntry)
        {
            var request = new RequestDto
            {
                Action = "registerDevice",
                DeviceEntry = deviceEntry
            };

            var response = await GetResponseFromAppApi(request);
            return response?.Success == true;
        }

        public async Task<bool> UnregisterDevice(string deviceId)
        {
            // A null or empty id is rejected here, so no request is sent.
            if (string.IsNullOrEmpty(deviceId))
            {
                Logger.Error("DeviceId is null");
                return false;
            }

            var request = new RequestDto
            {
                Action = "unregisterDevice",
                DeviceEntry = new DeviceEntry { DeviceId = deviceId }
            };

            var response = await GetResponseFromAppApi(request);
            return response?.Success == true;
        }

        public async Task<bool> ValidateReceipt(string receipt, string token, bool isAndroid)
        {
            var request = new RequestDto
            {
                Action = isAndroid ? "validateGoogleReceipt" : "validateAppleReceipt",
                Data = receipt,
                DeviceEntry = new DeviceEntry { DeviceId = token }
            };

            var response = await GetResponseFromAppApi(request);

            // Unlike the other actions, a missing response throws here, so a caller can tell a
            // failed check apart from a receipt the server rejected.
            if (response == null)
                throw new Exception("Could not check subscription");

            return response.Success;
        }

        public async Task<System.Collections.Generic.List<Station>> GetStations()
        {
            try
            {
                // The using declaration covers the awaited Task.Run, so the stream is disposed
                // only after deserialization has finished.
                using var response = await httpClient.GetStreamAsync(FromSetting(TempFileUrl));

                // Protobuf decoding runs on the thread pool, which keeps the calling thread free
                // while the list is read.
                return await Task.Run(() => Serializer.Deserialize<System.Collections.Generic.List<Station>>(response));
            }
            catch (System.TimeoutException)
            {
                Logger.Error("Timeout");
            }
            catch (TaskCanceledException)
            {
                Logger.Error("Task canceled");
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get response", ex);
            }

            // Any failure yields an empty list rather than null, so callers can enumerate the
            // result directly.
            return new System.Collections.Generic.List<Station>();
        }

        public async Task<StationAllData> GetAllData(Station station)
        {
            // ToDtoString converts both bounds to UTC strings, which gives a window from four days
            // ago up to now.
            var dateTo = DateTime.Now.ToDtoString();
            var dateFrom = DateTime.Now.AddDays(-4).ToDtoString();

            // Requests at most 2000 readings in that window. If the request fails or the body has
            // no results, the method returns null and the station is left unchanged.
            var result = await GetResponse<MeasurementDto>("measurements", 2000, $"location={station.Id}&date_from={dateFrom}&date_to={dateTo}");
            if (result?.Results == null)
                return null;

            // Timestamp is the newest reading time across all results, with readings that have no
            // date counted as 0. Data keeps readings that have a date, a positive value and a
            // parameter other than bc, then groups them by GetName. Each group takes Value and
            // Timestamp from its newest reading and lists AllReadings newest first. For example,
            // PM10 readings of 30 at 10:00 and 25 at 11:00 give Value from the 25 reading,
            // Timestamp 11:00, and AllReadings 25 then 30. Groups are ordered by CodeToOrder.
            var stationAllData = new StationAllData
            {
                Station = station,
                StationId = station.Id,
                StationName = station.FormattedCity,
                LocationName = station.Name,
                Timestamp = result.Results.Any() ? result.Results.Max(x => x.Date?.UTC.ToEpoch() ?? 0) : 0,
                Data = result.Results.Where(x => x.Date?.UTC != null && x.Value > 0 && x.Parameter != "bc")
                             .GroupBy(x => x.GetName())
                             .Select(x => new StationSensorData
                             {
                                 FullName = x.First().GetFullName(),
                                 Name = x.Key,
                                 Norm = WhoNorms.GetNorm(x.Key),
                                 Value = x.OrderByDescending(y => y.Date.UTC).First().GetValue(),
                                 Timestamp = x.OrderByDescending(y => y.Date.UTC).First().Date.UTC.ToEpoch(),
                                 AllReadings = x.Select(y => new SensorDataEntry
                                 {
                                     Timestamp = y.Date.UTC.ToEpoch(),
                                     Value = y.GetValue()
                                 })
                                 .OrderByDescending(y => y.Timestamp)
                                 .ToList()
                             })
                             .OrderBy(x => StationDto.CodeToOrder(x.Name))
                             .ToList()
            };

            // This must run before the station fields below, because they copy AirQualityIndex and
            // AirQualityIndexes from stationAllData.
            AirQualityIndexes.SetIndexes(stationAllData, stationAllData.Data);

            // Mutates the caller's station so its summary matches the fetched data. PM25 or PM10
            // stays null when no group is named exactly PM2.5 or PM10.
            station.PM25 = stationAllData.Data.FirstOrDefault(x => x.Name == "PM2.5")?.Value;
            station.PM10 = stationAllData.Data.FirstOrDefault(x => x.Name == "PM10")?.Value;
            station.AirQualityIndex = stationAllData.AirQualityIndex;
            station.AirQualityIndexes = stationAllData.AirQualityIndexes;
            station.Timestamp = stationAllData.Timestamp;

            return stationAllData;
        }

        public async Task<Station> GetClosestStation()
        {
            try
            {
                CrossGeolocator.Current.DesiredAccuracy = 1000;
                // Asks for a coarse fix and allows the GPS five seconds, trading precision for a
                // quick answer.
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(5));
                if (position == null) return null;

                var stations = await GetStations();
                // Sorting by distance from the fix puts the nearest station first; the distance
                // unit does not change the order. An empty station list gives null.
                return stations?.OrderBy(x => position.CalculateDistance(new Position(x.Latitude, x.Longitude), GeolocatorUtils.DistanceUnits.Miles)).FirstOrDefault();
            }
            catch (System.TimeoutException)
            {
                Logger.Error("Timeout");
            }
            catch (TaskCanceledException)
            {
                Logger.Error("Task canceled");
            }
            catch (GeolocationException ex)
            {
                // Geolocation failures are logged at info level rather than as errors. As with
                // every other failure in this method, the result is null.
                Logger.Info($"GPS error = {ex.Error}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while loading position", ex, true);
            }

            return null;
        }

        private async Task<PageDto<TResponse>> GetResponse<TResponse>(string path, int limit, string additionalParams = "") where TResponse : new()
        {
            try
            {
                // For path measurements and limit 2000, the address is the base followed by
                // measurements?limit=2000. Any extra parameters are appended after an ampersand.
                var url = $"{FromSetting(ApiUrl)}{path}?limit={limit}";
                if (additionalParams != "")
                    url += "&" + additionalParams;

                var response = await httpClient.GetStringAsync(url);
                // The same body is parsed twice, once as a page and once as an error shape. An
                // endpoint error is only logged, and the page is still returned if it parsed.
                var page = JsonConvert.DeserializeObject<PageDto<TResponse>>(response);
                var error = JsonConvert.DeserializeObject<ErrorResponseDto>(response);

                if (error?.Error != null)
                    Logger.Error($"Error from endpoint: Code={error.StatusCode}, Error={error.Error}, Message={error.Message}");

                // The exception thrown for a null page is caught by the handlers below, so the
                // caller only ever sees null.
                if (page == null)
                    throw new Exception("Could not parse response");

                return page;
            }
            catch (System.TimeoutException)
            {
                Logger.Error("Timeout");
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as TaskCanceledException, so this branch also
                // covers the 30-second limit.
                Logger.Error("Task canceled");
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get response", ex);
            }

            return null;
        }

        private async Task<ResponseDto> GetResponseFromAppApi(RequestDto request)
        {
            try
            {
                // The request body is the RequestDto serialized as JSON. The HTTP status code is
                // not checked, so the body is parsed whatever status comes back.
                var content = new StringContent(JsonConvert.SerializeObject(request));
                var response = await httpClient.PostAsync(FromSetting(AppApiUrl), content);
                var responseString = await response.Content.ReadAsStringAsync();
                var parsed = JsonConvert.DeserializeObject<ResponseDto>(responseString);

                if (parsed == null)
                    throw new Exception("Could not parse response");

                // Server messages for receipt actions are logged as subscription details at info
                // level, while other actions log them as errors. In both cases the parsed response
                // is returned, and callers decide by Success.
                if (parsed.ErrorMessage != null || parsed.InternalError != null)
                {
                    if (request.Action == "validateAppleReceipt" || request.Action == "validateGoogleReceipt")
                        Logger.Info("Subscription details from server: " + string.Join(", ", new[] { parsed.ErrorMessage, parsed.InternalError }.Where(x => x != null)));
                    else
                        Logger.Error("Error from endpoint: ErrorMessage=" + parsed.ErrorMessage + ", InternalError=" + parsed.InternalError);
                }

                Logger.Info($"Response for action = {request.Action} with status = {parsed.Success}");

                return parsed;
            }
            catch (System.TimeoutException)
            {
                Logger.Error("Timeout");
            }
            catch (TaskCanceledException)
            {
                Logger.Error("Task canceled");
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get response", ex);
            }

            return null;
        }
    }
}
