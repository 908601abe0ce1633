// Stand-in for Xamarin.Essentials Geolocation: the fix comes from DEVICE_LOCATION="lat,lon"; without
// it the device has no fix and both calls return null.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        static Location Fix()
        {
            string[] parts = (Environment.GetEnvironmentVariable("DEVICE_LOCATION") ?? string.Empty).Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                return new Location(lat, lon);
            }
            return null;
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        /// <summary>
        /// The request and its accuracy are ignored here, unlike Xamarin.Essentials, which uses the
        /// desired accuracy when asking the device.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Fix());
        }
    }
}
