/*
 * A base view model that raises property-change notifications and wraps device queries:
 * connectivity with a ping of a server host, battery level and energy-saver state, current or last
 * known location, and text formatting of dates and decimals. CheckInternet combines the platform's
 * network-access report with ServidorActivo, so both must succeed.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VelroTia.Annotations;
using Xamarin.Essentials;

namespace VelroTia.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
       
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            // Raises PropertyChanged on every assignment, even when the value does not change.
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        #region "Methodos"

        public bool CheckInternet(string _srv)
        {
            // The ping is attempted only when the platform reports internet access, which avoids a
            // 3.5-second wait when offline.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (ServidorActivo(_srv))
                {
                    return true;
                }

            }

            return false;
        }

        public int Bateria()
        {
            // ChargeLevel is a fraction, so 0.876 becomes 87.6 and is truncated to 87 rather than
            // rounded.
            var lvl = Convert.ToInt32(Math.Truncate(Battery.ChargeLevel * 100d));
            return lvl;
        }

        public bool ServidorActivo(string _srv)
        {
            _srv = _srv.Replace("http://", "").Split(':')[0];

            try
            {
                using var ping = new Ping();
                // Waits up to 3500 ms. Any exception, such as a host that cannot be resolved, is
                // turned into false by the catch.
                var respuesta = ping.Send(_srv, 3500);
                return respuesta != null && respuesta.Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public async Task<Location> ObtenerUbicacionActual()
        {
            try
            {
                // Asks for high accuracy with an 8-second timeout. Permission or timeout failures
                // surface as null through the catch.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.High,
                    Timeout = TimeSpan.FromMilliseconds(8000)
                });

                return location;

            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<Location> ObtenerUltimaUbicacion()
        {
            // Has no try/catch, so unlike ObtenerUbicacionActual, any exception reaches the
            // caller.
            var location = await Geolocation.GetLastKnownLocationAsync();

            return location;
        }

        public string HelpConverterDate(DateTime inVal)
        {
            try
            {
                var outVal = inVal.ToString("dd-MM-yyyy");
                return outVal;
            }
            catch (Exception)
            {
                return "error";
            }
        }

        public string HelpConverterInt(decimal inVal)
        {
            try
            {
                // The "0" format rounds to a whole number, so 12.7 gives "13".
                var outVal = inVal.ToString("0");
                return outVal;
            }
            catch (Exception)
            {
                return "error";
            }
        }
        public string HelpConverterDecimal(decimal inVal)
        {
            try
            {
                // Zero and negative inputs both give "0". Positive values keep at most two
                // decimals, so 3.456 gives "3.46" and 5.10 gives "5.1".
                if (inVal > 0)
                { 
                    var outVal = inVal.ToString("0.##");
                    return outVal;
                }

                return "0";
            }
            catch (Exception)
            {
                return "error";
            }
        }

        public bool ModoAhorro()
        {
            if (Battery.EnergySaverStatus == EnergySaverStatus.On)
            {
                return true;
            }

            return false;
        }

        #endregion
    }

}
