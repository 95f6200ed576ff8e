/*
 * Holds the state behind the gestion screen and the calls that send locally stored records to the
 * server. The four boolean flags and the date window are notifying properties set from outside,
 * and the constructor gives them defaults along with a fixed list of reference types. Each sync
 * method builds an HttpHelper and posts under the given base URL. When the server answers
 * "Created", it marks or deletes the local App.Database copy. It reports the outcome as a string,
 * where "OK" means success and anything else is a server reply or exception text.
 */
using VelroTia.Helpers;
using VelroTia.Models;
using System;
using System.Threading.Tasks;

using System.Collections.ObjectModel;

namespace VelroTia.ViewModels
{
    public class GestionViewModel : BaseViewModel
    {
        /// <summary>
        /// Bounds of a date range, set once by the constructor from the device clock and not moved
        /// afterwards within this class.
        /// </summary>
        private DateTime _fechaMinima;
        private DateTime _fechaMaxima;
        private ObservableCollection<String> _tipoReferencia;
        private Boolean _esCompromisoPago;
        /// <summary>
        /// Flags for the kind of gestion being recorded; they start false, and GestionPage sets
        /// them from the gestion name and the phone field.
        /// </summary>
        private Boolean _esPago, _esActualizacion, _esDiferimiento;
        public Boolean EsDiferimiento
        {
            get => _esDiferimiento;
            // Like every setter here, this raises the notification on each assignment, even when
            // the value is unchanged, and the literal must match the property name for bindings to
            // refresh.
            set
            {
                _esDiferimiento = value;
                OnPropertyChanged("EsDiferimiento");
            }
        }

        public Boolean EsActualizacion
        {
            get => _esActualizacion;
            set
            {
                _esActualizacion = value;
                OnPropertyChanged("EsActualizacion");
            }
        }
        public Boolean EsPago
        {
            get => _esPago;
            set
            {
                _esPago = value;
                OnPropertyChanged("EsPago");
            }
        }
        public Boolean EsCompromisoPago
        {
            get => _esCompromisoPago;
            set
            {
                _esCompromisoPago = value;
                OnPropertyChanged("EsCompromisoPago");
            }
        }

        public ObservableCollection<String> TipoReferencia
        {
            get => _tipoReferencia;
            set
            {
                _tipoReferencia = value;
                OnPropertyChanged("TipoReferencia");
            }
        }

        public DateTime FechaMaxima
        {
            get => _fechaMaxima;
            set
            {
                _fechaMaxima = value;
                OnPropertyChanged("FechaMaxima");
            }
        }

        public DateTime FechaMinima
        {
            get => _fechaMinima;
            set
            {
                _fechaMinima = value;
                OnPropertyChanged("FechaMinima");
            }
        }

        public GestionViewModel()
        {
            // Both bounds keep the current time of day, and AddMonths clamps to the end of a
            // shorter month, so a view model built on 31 January ends its window on 28 or 29
            // February.
            FechaMinima = DateTime.Now.AddDays(1);
            FechaMaxima = DateTime.Now.AddMonths(1);
            EsCompromisoPago = false;
            EsDiferimiento = false;
            EsPago = false;
            EsActualizacion = false;
            // The eleven entries are built in a separate collection and assigned once, so one
            // TipoReferencia change is raised instead of one per item; this order is the order
            // consumers see.
            ObservableCollection<String> tpRef = new ObservableCollection<String>();
            tpRef.Add("CLIENTE");
            tpRef.Add("ESPOSA");
            tpRef.Add("HERMANOS");
            tpRef.Add("TIOS");
            tpRef.Add("PADRES");
            tpRef.Add("HIJOS");
            tpRef.Add("GARANTES");
            tpRef.Add("PARIENTES");
            tpRef.Add("VECINOS");
            tpRef.Add("TRABAJADORES");
            tpRef.Add("OTROS");
            TipoReferencia = tpRef;
        }


        public async Task<String> SincronizaGestion(String Url, GestionesModel _Gestion)
        {
            String respuesta = "";
            HttpHelper service = new HttpHelper();
            try
            {
                respuesta = await service.PostJsonStringAsync<GestionesModel>(Url + "/api/grabargestiones", _Gestion);
                // Only a "Created" reply marks the gestion synced locally by CODIGO_COMPROBANTE;
                // any reply that does not throw still sets respuesta to "OK" below.
                if (respuesta == "Created")
                {
                    await App.Database.GestionSincronizada(_Gestion.CODIGO_COMPROBANTE);
                }
                respuesta = "OK";
            }
            catch (Exception ex)
            {
                // Failures are not rethrown: the full exception text becomes the return value,
                // which callers treat as anything other than "OK".
                respuesta = ex.ToString();
            }
            return respuesta;
        }

        public async Task<String> SincronizaTelefono(String Url, TelefonosModel _telefono)
        {
            String respuesta = "";
            HttpHelper service = new HttpHelper();
            try
            {
                respuesta = await service.PostJsonStringAsync<TelefonosModel>(Url + "/api/GrabaTelefono", _telefono);
                if (respuesta == "Created")
                {
                    // Same pattern as SincronizaGestion, but the local record is marked by its
                    // phone number.
                    await App.Database.TelefonoSincronizado(_telefono.NUMERO_TELEFONO);
                }
                respuesta = "OK";
            }
            catch (Exception ex)
            {
                respuesta = ex.ToString();
            }
            return respuesta;
        }

        /// <summary>
        /// Thin wrapper that lets the page check for local deferred instalments before trying to
        /// sync them.
        /// </summary>
        public async Task<int> CuentaCuotasDiferidas(String codComp)
        {
            int respuesta = await App.Database.ObtenerCantidadCuotasDiferidas(codComp);

            return respuesta;
        }

        public async Task<int> EliminaCuotas(String codComp)
        {
            int respuesta = await App.Database.EliminarCuotas(codComp);
            return respuesta;
        }

        /// <summary>
        /// Posts each deferred instalment of the comprobante in turn and deletes them locally only
        /// when the server created every one of them.
        /// </summary>
        public async Task<String> SincronizaDiferidas(String Url, String codcomp)
        {
            // Starts empty, so a comprobante with no deferred instalments skips the loop, returns
            // "" and deletes nothing; the page avoids this by counting first.
            String respuesta = "";
            HttpHelper service = new HttpHelper();
            try
            {
                foreach (CuotasModel cuota in await App.Database.ObtenerCuotasDiferidas(codcomp))
                {
                    // The first instalment the server does not create stops the run, and nothing
                    // is deleted.
                    respuesta = await service.PostJsonStringAsync<CuotasModel>(Url + "/api/Formapago", cuota);
                    if (respuesta == "Created")
                    {
                        respuesta = "OK";
                    }
                    else
                    {
                        respuesta = "Cuota no grabada: " + respuesta;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception midway, for example on the third of five posts, leaves exception
                // text here, so the two instalments already created on the server also stay stored
                // locally.
                respuesta = ex.ToString();
            }
            // Deletion sits outside the try, so an exception from EliminarCuotas reaches the
            // caller instead of becoming a string.
            if(respuesta=="OK")
                await App.Database.EliminarCuotas(codcomp);
            return respuesta;
        }





    }
}
