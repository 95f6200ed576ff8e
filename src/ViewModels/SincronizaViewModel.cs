/*
 * Pushes locally stored, unsent records to the server and keeps counters for the screen.
 * SincronizarTodo reads the pending gestiones, verificaciones and telefonos from App.Database and
 * sends them in that order, one HTTP call per record, through SincronizaGestion,
 * SincronizaVerificacion and SincronizaTelefono. Each of those marks its record as sent in the
 * database when the server answers "Created". Cuenta recomputes the four record counts and the
 * route sheet totals; it runs on construction and after a completed sync. The server base address
 * is read from Application.Current.Properties["IP"].
 */
using VelroTia.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelroTia.Helpers;
using System;
using Plugin.FileUploader;
using Xamarin.Forms;
using Plugin.FileUploader.Abstractions;
using System.Net;
using System.Net.Http;
using Xamarin.Essentials;

namespace VelroTia.ViewModels
{
    public class SincronizaViewModel : BaseViewModel
    {
        private string _gestRealizadas;
        private string _gestSincronizadas;
        private string _verifRealizadas;
        private string _verifSincronizadas;
        private int _totalGestiones;
        private int _mitadGestiones;
        public int MitadGestiones
        {
            get => _mitadGestiones;
            set
            {
                _mitadGestiones = value;
                OnPropertyChanged("MitadGestiones");
            }
        }
        public int TotalGestiones
        {
            get => _totalGestiones;
            set
            {
                _totalGestiones = value;
                OnPropertyChanged("TotalGestiones");
            }
        }
        public string GestSincronizadas
        {
            get => _gestSincronizadas;
            set
            {
                _gestSincronizadas = value;
                OnPropertyChanged("GestSincronizadas");
            }
        }
        public string VerifRealizadas
        {
            get => _verifRealizadas;
            set
            {
                _verifRealizadas = value;
                OnPropertyChanged("VerifRealizadas");
            }
        }
        public string VerifSincronizadas
        {
            get => _verifSincronizadas;
            set
            {
                _verifSincronizadas = value;
                OnPropertyChanged("VerifSincronizadas");
            }
        }
        public string GestRealizadas
        {
            get => _gestRealizadas;
            set
            {
                _gestRealizadas = value;
                OnPropertyChanged("GestRealizadas");
            }
        }
        public SincronizaViewModel()
        {
            // The Task wraps an async lambda, so it counts as finished at the lambda's first
            // await. Nothing can wait on it for the counts, and errors from Cuenta are only
            // written to the console.
            Task task = new Task(async () =>
            {
                try
                {
                    await Cuenta();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
            task.Start();
        }
        /// <summary>
        /// Returns "OK" when every pending record was accepted. Otherwise it returns a Spanish
        /// message naming the first kind of record that failed, or the exception text. Each return
        /// below switches KeepScreenOn and IsBusy back off.
        /// </summary>
        public async Task<string> SincronizarTodo()
        {
            DeviceDisplay.KeepScreenOn = true;
            IsBusy = true;
            var gestionesPorSync = new List<GestionesModel>();
            var verificacionesPorSync = new List<HistoriaPersonaModel>();
            var telefonosPorSync = new List<TelefonosModel>();
            // These three reads run before the try, so an exception from them reaches the caller
            // instead of being returned as text.
            gestionesPorSync = await App.Database.GestionesSinSincronizar();
            verificacionesPorSync = await App.Database.VerifSinSincronizar();
            telefonosPorSync = await App.Database.TelefonosSinSincronizar();
            try
            {
                // Sending stops at the first record not answered "OK": records already sent stay
                // marked, and the rest, including the other two kinds, wait for the next call. For
                // example, if the third of five gestiones fails, two are synced and no
                // verificacion or telefono is sent.
                if (gestionesPorSync.Count > 0)
                {
                    foreach (GestionesModel ges in gestionesPorSync)
                    {
                        // Properties["IP"] is read again for each record; if the key is absent,
                        // the KeyNotFoundException lands in the catch below.
                        var rsp2 = await SincronizaGestion(Application.Current.Properties["IP"].ToString(), ges);
                        if (rsp2 != "OK")
                        {
                            // Early returns skip Cuenta, so the displayed counts are not refreshed
                            // after a partial sync.
                            IsBusy = false;
                            DeviceDisplay.KeepScreenOn = false;
                            return "Sucedió un error al sincronizar las gestiones, Intente Nuevamente";
                        }
                    }
                }
                if (verificacionesPorSync.Count > 0)
                {
                    foreach (HistoriaPersonaModel veri in verificacionesPorSync)
                    {
                        var rsp2 = await SincronizaVerificacion(Application.Current.Properties["IP"].ToString(), veri);
                        if (rsp2 != "OK")
                        {
                            IsBusy = false;
                            DeviceDisplay.KeepScreenOn = false;
                            return "Sucedió un error al sincronizar las verificaciones, Intente Nuevamente";
                        }
                    }
                }
                if (telefonosPorSync.Count > 0)
                {
                    foreach (TelefonosModel tele in telefonosPorSync)
                    {
                        var rsp2 = await SincronizaTelefono(Application.Current.Properties["IP"].ToString(), tele);
                        if (rsp2 != "OK")
                        {
                            IsBusy = false;
                            DeviceDisplay.KeepScreenOn = false;
                            return "Sucedió un error al sincronizar los telefonos, Intente Nuevamente";
                        }
                    }
                }
                IsBusy = false;
                DeviceDisplay.KeepScreenOn = false;
                // Recounts after success so the screen shows the new synced totals; Cuenta sets
                // IsBusy back to true and then to false while it runs.
                await Cuenta();
                return "OK";
            }
            catch (Exception ex)
            {
                DeviceDisplay.KeepScreenOn = false;
                IsBusy = false;
                await Cuenta();
                return ex.ToString();
            }
        }
        public async Task<string> SincronizaVerificacion(string Url, HistoriaPersonaModel _verificacionRealizada)
        {
            var rspBodega = "";
            var service = new HttpHelper();
            try
            {
                rspBodega = await service.PostJsonStringAsync<HistoriaPersonaModel>(Url + "/api/grabaverificacion", _verificacionRealizada);
                // Any other reply is not "OK", and the record stays unsynced to be sent on the
                // next run.
                if (rspBodega == "Created")
                {
                    // Photos are fetched by the person code alone and uploaded one at a time. A
                    // non-200 reply throws and leaves the record unmarked, so the next run posts
                    // the verificacion and all its photos again.
                    var imagenes = await App.Database.ObtenerImagenes(_verificacionRealizada.COD_PERSONA);
                    foreach (var img in imagenes)
                    {
                        var parameters = new Dictionary<string, string> { { "cedula", _verificacionRealizada.COD_PERSONA } };
                        FileUploadResponse reps = await CrossFileUploader.Current.UploadFileAsync(Url + "/api/UploadImage", new FilePathItem("file", img.ubicacionImagen), parameters);
                        if (reps.StatusCode != (int)HttpStatusCode.OK)
                        {
                            throw new HttpRequestException(reps.Message);
                        }
                        // Adds half a second per photo, so four photos add two seconds.
                        await Task.Delay(500);
                    }
                    _verificacionRealizada.SINCRONIZADO = "S";
                    await App.Database.ActualizaVerificacionEnviada(_verificacionRealizada);
                    rspBodega = "OK";
                }
                else
                {
                    rspBodega = "Verificacion no grabada: " + rspBodega;
                }
            }
            catch (Exception ex)
            {
                rspBodega = ex.ToString();
            }
            return rspBodega;
        }
        /// <summary>
        /// Returns "OK" whenever the POST did not throw, even if the reply was not "Created". In
        /// that case the gestion stays unmarked and SincronizarTodo moves on to the next one, so
        /// the gestion is sent again on a later run.
        /// </summary>
        public async Task<string> SincronizaGestion(string Url, GestionesModel _Gestion)
        {
            var rspBodega = "";
            var service = new HttpHelper();
            try
            {
                rspBodega = await service.PostJsonStringAsync<GestionesModel>(Url + "/api/grabargestiones", _Gestion);
                if (rspBodega == "Created")
                {
                    // Marks the gestion by CODIGO_COMPROBANTE, not by the SECUENCIA key.
                    await App.Database.GestionSincronizada(_Gestion.CODIGO_COMPROBANTE);
                }
                rspBodega = "OK";
            }
            catch (Exception ex)
            {
                rspBodega = ex.ToString();
            }
            return rspBodega;
        }
        /// <summary>
        /// Sets the four count strings and then the two route sheet totals; each list is loaded in
        /// full only to take its Count.
        /// </summary>
        public async Task Cuenta()
        {
            IsBusy = true;
            List<GestionesModel> ListGestionesRealizadas = new List<GestionesModel>();
            List<GestionesModel> ListGestionesSync = new List<GestionesModel>();
            List<HistoriaPersonaModel> ListPersonaHistoria = new List<HistoriaPersonaModel>();
            List<HistoriaPersonaModel> ListPersonaHistoriaSync = new List<HistoriaPersonaModel>();
            ListGestionesRealizadas = await App.Database.CuentaGestionesRealizadas();
            ListGestionesSync = await App.Database.GestionesSincronizadas();
            ListPersonaHistoria = await App.Database.ObtenerTodasVerificaciones();
            ListPersonaHistoriaSync = await App.Database.VerifSincronizadas();
            GestRealizadas = ListGestionesRealizadas.Count.ToString();
            GestSincronizadas = ListGestionesSync.Count.ToString();
            VerifRealizadas = ListPersonaHistoria.Count.ToString();
            VerifSincronizadas = ListPersonaHistoriaSync.Count.ToString();
            await CuentaTotalHoja();
            await CuentaMitadHoja();
            IsBusy = false;
        }

        public async Task<string> CuentaTotalHoja()
        {
            int rspTotal = 0;
            var hojasRuta = await App.Database.ObtenerHojasRuta();
            rspTotal = hojasRuta.Count;
            TotalGestiones = rspTotal;
            return rspTotal.ToString();
        }
        /// <summary>
        /// Loads the route sheets again instead of reusing the list from CuentaTotalHoja.
        /// </summary>
        public async Task<string> CuentaMitadHoja()
        {
            int rspTotal = 0;
            var hojasRuta =  await App.Database.ObtenerHojasRuta();
            // Integer division rounds down: 7 sheets give 3, and 1 sheet gives 0.
            rspTotal = hojasRuta.Count / 2;
            MitadGestiones = rspTotal;
            return rspTotal.ToString();
        }

        /// <summary>
        /// Follows the same pattern as SincronizaGestion: any reply that does not throw counts as
        /// "OK", and only a "Created" reply marks the telefono as sent, by NUMERO_TELEFONO.
        /// </summary>
        public async Task<string> SincronizaTelefono(string Url, TelefonosModel _telefono)
        {
            var rspBodega = "";
            var service = new HttpHelper();
            try
            {
                rspBodega = await service.PostJsonStringAsync(Url + "/api/GrabaTelefono", _telefono);
                if (rspBodega == "Created")
                {
                    await App.Database.TelefonoSincronizado(_telefono.NUMERO_TELEFONO);
                }
                rspBodega = "OK";
            }
            catch (Exception ex)
            {
                rspBodega = ex.ToString();
            }
            return rspBodega;
        }
    }
}
