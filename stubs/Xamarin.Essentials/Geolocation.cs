// Stand-in for Xamarin.Essentials.Geolocation: the device's position comes from the setting PELNOTRA_LOCATION
// ("lat,lon"); without it there is no fix and the lookup gives null.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        /// <summary>
        /// The accuracy is ignored here, and so is Timeout, whereas the library passes both to the
        /// platform's location request.
        /// </summary>
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
        }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var setting = Environment.GetEnvironmentVariable("PELNOTRA_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return Task.FromResult<Location>(null);
            }
            var parts = setting.Split(',');
            var location = new Location(
                double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
            return Task.FromResult(location);
        }
    }
}
