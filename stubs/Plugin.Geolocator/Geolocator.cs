// Stand-in for the Plugin.Geolocator package (not served here): the device's GPS. The position is
// read from the setting IXRETIX_GPS ("latitude,longitude", invariant culture); with none set, or with
// IXRETIX_LOCATION=denied, the GPS answers as a device whose location access is refused.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task<Position> GetLastKnownLocationAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();
    }

    class Geolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// The timeout is ignored and the answer comes at once, while the real plugin waits for a
        /// fix up to that timeout; DesiredAccuracy is kept but never read here, whereas the real
        /// plugin hands it to the platform's location request.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var setting = Environment.GetEnvironmentVariable("IXRETIX_GPS");
            if (string.IsNullOrWhiteSpace(setting) || Environment.GetEnvironmentVariable("IXRETIX_LOCATION") == "denied")
                throw new GeolocationException(GeolocationError.Unauthorized);
            var parts = setting.Split(',');
            return Task.FromResult(new Position(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }

        public async Task<Position> GetLastKnownLocationAsync()
        {
            try
            {
                return await GetPositionAsync();
            }
            catch (GeolocationException)
            {
                return null;
            }
        }
    }

    public static class GeolocatorUtils
    {
        public enum DistanceUnits
        {
            Kilometers,
            Miles
        }

        const double EarthRadiusKm = 6371.0;

        // Haversine great-circle distance.
        public static double CalculateDistance(this Position position, Position other, DistanceUnits units = DistanceUnits.Kilometers)
        {
            double rad(double d) => d * Math.PI / 180;
            var dLat = rad(other.Latitude - position.Latitude);
            var dLon = rad(other.Longitude - position.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(rad(position.Latitude)) * Math.Cos(rad(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }
}
