// Stand-in for Xamarin.Essentials Geolocation: VELROTIA_GPS "lat,lon" (invariant culture) is where
// the device is; unset means location is off.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        /// <summary>
        /// Only High of the library's accuracy levels.
        /// </summary>
        High
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        // When the position was read, in UTC as the phone gives it.
        public DateTimeOffset Timestamp { get; set; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request is ignored: neither accuracy nor Timeout changes what comes back, and it
        /// comes back at once.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var location = Leer();
            if (location == null)
            {
                throw new FeatureNotEnabledException("La ubicación está desactivada (VELROTIA_GPS no está definida).");
            }
            return Task.FromResult(location);
        }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(Leer());
        }

        static Location Leer()
        {
            var gps = Environment.GetEnvironmentVariable("VELROTIA_GPS");
            if (string.IsNullOrWhiteSpace(gps))
            {
                return null;
            }
            var partes = gps.Split(',');
            double latitud = 0, longitud = 0;
            if (partes.Length != 2
                || !double.TryParse(partes[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitud)
                || !double.TryParse(partes[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitud))
            {
                // A malformed value throws FormatException, from GetLastKnownLocationAsync as
                // well.
                throw new FormatException("VELROTIA_GPS debe ser \"latitud,longitud\", p. ej. \"-2.17,-79.92\"; es \"" + gps + "\".");
            }
            return new Location
            {
                Latitude = latitud,
                Longitude = longitud,
                Timestamp = DateTimeOffset.UtcNow
            };
        }
    }
}
