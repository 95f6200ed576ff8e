// Stand-in for Xamarin.Essentials Connectivity: VELROTIA_RED=none means no network, else internet.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Lacks the library's Unknown, Local and ConstrainedInternet values.
    /// </summary>
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var red = Environment.GetEnvironmentVariable("VELROTIA_RED");
                if (string.Equals(red?.Trim(), "none", StringComparison.OrdinalIgnoreCase))
                {
                    return NetworkAccess.None;
                }
                return NetworkAccess.Internet;
            }
        }
    }
}
