// Stand-in for Xamarin.Essentials DeviceDisplay: the terminal has no screen to keep on, so the
// setting is only remembered.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
