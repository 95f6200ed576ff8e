// Stand-in for Xamarin.Essentials AppInfo: the version is the running program's.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                var version = Assembly.GetEntryAssembly()?.GetName().Version;
                return version != null ? version.ToString() : "1.0";
            }
        }
    }
}
