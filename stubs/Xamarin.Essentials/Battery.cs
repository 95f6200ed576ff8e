// Stand-in for Xamarin.Essentials Battery: VELROTIA_BATERIA is the charge 0-100 (unset: 100),
// VELROTIA_AHORRO "1", "true" or "si" turns the energy saver on.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Has no Unknown member, unlike the library's enum.
    /// </summary>
    public enum EnergySaverStatus
    {
        Off,
        On
    }

    public static class Battery
    {
        // From 0 to 1, as on the phone.
        public static double ChargeLevel
        {
            get
            {
                var carga = Environment.GetEnvironmentVariable("VELROTIA_BATERIA");
                if (string.IsNullOrWhiteSpace(carga))
                {
                    return 1.0;
                }
                double valor;
                if (!double.TryParse(carga.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out valor))
                {
                    // A value that does not parse throws; the library's property reads the device
                    // instead.
                    throw new FormatException("VELROTIA_BATERIA debe ser la carga de 0 a 100; es \"" + carga + "\".");
                }
                return Math.Max(0, Math.Min(100, valor)) / 100.0;
            }
        }

        public static EnergySaverStatus EnergySaverStatus
        {
            get
            {
                var ahorro = (Environment.GetEnvironmentVariable("VELROTIA_AHORRO") ?? "").Trim().ToLowerInvariant();
                if (ahorro == "1" || ahorro == "true" || ahorro == "si" || ahorro == "sí")
                {
                    return EnergySaverStatus.On;
                }
                return EnergySaverStatus.Off;
            }
        }
    }
}
