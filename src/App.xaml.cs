/*
 * Chooses the start page from the persisted "loggin" flag and, when the app resumes online with a
 * login, pushes every record still unsent from the local CobraData store to the server whose base
 * address is kept in Properties["IP"]. SincronizarTodo reads the three pending lists up front and
 * sends them in a fixed order: gestiones, then verificaciones, then telefonos. Each per-record
 * method turns any exception into its returned text, so the caller treats anything other than "OK"
 * as a failure and stops there. Records are marked as synced locally only after the server answers
 * "Created", so unsent ones are picked up again on the next resume.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using System.Threading.Tasks;
using VelroTia.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelroTia.Views;
using VelroTia.Models;
using VelroTia.Services;
using VelroTia.Helpers;
using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using Newtonsoft.Json;
namespace VelroTia
{
    public partial class App : Application
    {
        ToastLength toastLength;
        private static CobraData database;
        /// <summary>
        /// Opened on first access and reused after that. The platform IFileHelper turns the file
        /// name "cobrax.db3" into a local path for each platform.
        /// </summary>
        public static CobraData Database
        {
            get
            {
                if (database == null)
                {
                    database = new CobraData(DependencyService.Get<IFileHelper>().GetLocalFilePath("cobrax.db3"));
                }
                return database;
            }
        }
        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();
            bool haylogin = false;

            
            try
            {
                // A missing key counts as not logged in. Convert.ToBoolean returns a stored bool
                // as it is and parses "true"/"false" text, so any other stored value throws and
                // lands in the catch below.
                if (Current.Properties.ContainsKey("loggin"))
                {
                 haylogin = Convert.ToBoolean(Current.Properties["loggin"]);
                    Console.WriteLine("llega" + haylogin.ToString());
                }

                if (!haylogin)
                {
                    NavigationPage navigationPage = new NavigationPage(new MainPage());
                    MainPage = navigationPage;
                }
                else
                {
                    NavigationPage navigationPage = new NavigationPage(new Page1());
                    MainPage = navigationPage;
                }
            }
            catch (Exception ex)
            {
                // Any failure while choosing the start page shows the exception text and falls
                // back to the login-less MainPage, so the app always gets a root page.
                CrossToastPopUp.Current.ShowToastMessage(ex.ToString(), toastLength);
                NavigationPage navigationPage = new NavigationPage(new MainPage());
                MainPage = navigationPage;
            }
         
        }
        protected override void OnStart()
        {
        }
        protected override void OnSleep()
        {
        }
        /// <summary>
        /// Reports true only for full Internet access; ConstrainedInternet, Local and None all
        /// return false.
        /// </summary>
        public bool CheckInternet()
        {
            NetworkAccess accessType = Connectivity.NetworkAccess;
            if (accessType == NetworkAccess.Internet)
            {
                return true;
            }
            else
                return false;
        }
        protected override void OnResume()
        {
            if (CheckInternet())
            {
                bool hayLogging = false;
                if (Current.Properties.ContainsKey("loggin"))
                {
                    // Unlike the constructor, the value is converted through its text form, which
                    // gives the same result for a stored bool or a "True"/"False" string.
                    hayLogging = Convert.ToBoolean(Current.Properties["loggin"].ToString());
                }
                if (hayLogging)
                {
                    // Runs on the UI thread so the toast is shown from there. The lambda is not
                    // awaited, so OnResume returns before the sync finishes.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        CrossToastPopUp.Current.ShowToastMessage(await SincronizarTodo(), toastLength);

                    });
                }
            }
        }
        //zona de Sincronizador

        public async Task<string> SincronizarTodo()
        {
            // Kept on for the whole sync. The finally block below turns it off again even after an
            // early return or a caught exception.
            DeviceDisplay.KeepScreenOn = true;  
            List<GestionesModel> gestionesPorSync = new List<GestionesModel>();
            List<HistoriaPersonaModel> verificacionesPorSync = new List<HistoriaPersonaModel>();
            List<TelefonosModel> telefonosPorSync = new List<TelefonosModel>();
            gestionesPorSync = await Database.GestionesSinSincronizar();
            verificacionesPorSync = await Database.VerifSinSincronizar();
            telefonosPorSync = await Database.TelefonosSinSincronizar();

            try
            {
                if (gestionesPorSync.Count > 0)
                {
                    foreach (GestionesModel itemgestion in gestionesPorSync)
                    {
                        // The first record that does not return "OK" ends the whole run. For
                        // example, with three gestiones where the second fails, only the first is
                        // marked; the other two, and all verificaciones and telefonos, stay
                        // pending until the next run. A missing "IP" key throws and is returned as
                        // text by the catch.
                        if (await SincronizaGestion(Current.Properties["IP"].ToString(), itemgestion) != "OK")
                        {
                            return "Sucedió un error al sincronizar las gestiones, Intente Nuevamente";
                        }
                    }
                }
                if (verificacionesPorSync.Count > 0)
                {
                    foreach (HistoriaPersonaModel itemverificacion in verificacionesPorSync)
                    {
                        if (await SincronizaVerificacion(Current.Properties["IP"].ToString(), itemverificacion) != "OK")
                        {
                            return "Sucedió un error al sincronizar las verificaciones, Intente Nuevamente";
                        }
                    }
                }
                if (telefonosPorSync.Count > 0)
                {
                    foreach (TelefonosModel itemtelefono in telefonosPorSync)
                    {
                        if (await SincronizaTelefono(Current.Properties["IP"].ToString(), itemtelefono) != "OK")
                        {
                            return "Sucedió un error al sincronizar los telefonos, Intente Nuevamente";
                        }
                    }
                }
                return "Gestiones Sincronizadas"; 
            }
            catch (Exception ex)
            {
                // Returns the exception text instead of throwing, so the caller in OnResume can
                // always show something in the toast.
                return ex.ToString();
            }
            finally
            {
                DeviceDisplay.KeepScreenOn = false;
            }
        }
        public async Task<string> SincronizaVerificacion(string Url, HistoriaPersonaModel _verificacionRealizada)
        {
            string Resultado = "";
            HttpHelper httpHelper = new HttpHelper();
            try
            {
                // The path is appended directly to Url. Only a "Created" reply goes on to the
                // image uploads and the local update.
                Resultado = await httpHelper.PostJsonStringAsync<HistoriaPersonaModel>(Url + "/api/grabaverificacion", _verificacionRealizada);

                if (Resultado == "Created")
                {
                    // Subir Imagenes
                    var imagenes = await Database.ObtenerImagenes(_verificacionRealizada.COD_PERSONA);
                    // Each stored image for this COD_PERSONA is sent as the multipart field
                    // "file", together with the person's code as "cedula". Any reply other than
                    // 200 throws, so the record is not marked and will be posted again on a later
                    // run.
                    foreach (ImagenesVerificacionModel itemImagen in imagenes)
                    {

                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("cedula", _verificacionRealizada.COD_PERSONA);
                        FileUploadResponse respuesta = await Plugin.FileUploader.CrossFileUploader.Current.UploadFileAsync(
                            Url + "/api/UploadImage",
                            new FilePathItem("file", itemImagen.ubicacionImagen),
                            parameters,
                            null);
                        if (respuesta.StatusCode != (int)HttpStatusCode.OK)
                        {
                            throw new System.Net.Http.HttpRequestException(respuesta.Message);
                        }
                    }
                    // Set only after every image upload has succeeded; then the updated record is
                    // written back through ActualizaVerificacionEnviada.
                    _verificacionRealizada.SINCRONIZADO = "S";
                    await Database.ActualizaVerificacionEnviada(_verificacionRealizada);
                    Resultado = "OK";
                }
                else
                {
                    // Only "Created" marks the record as sent locally and reports "OK".
                    Resultado = "Verificacion no grabada: " + Resultado;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes the result text, which is never "OK", so SincronizarTodo
                // stops at this record.
                Resultado = ex.ToString();
            }


            return Resultado;



        }
        public async Task<string> SincronizaGestion(string Url, GestionesModel _Gestion)
        {
            string Resultado = "";
            HttpHelper httpHelper = new HttpHelper();
            try
            {
                Resultado = await httpHelper.PostJsonStringAsync<GestionesModel>(Url + "/api/grabargestiones", _Gestion);

                // The gestion is marked in the database by its CODIGO_COMPROBANTE; the
                // Sincronizado field on the object only changes this in-memory copy.
                if (Resultado == "Created")
                {
                    _Gestion.Sincronizado = "S";
                    await Database.GestionSincronizada(_Gestion.CODIGO_COMPROBANTE);
                }
                // Set once the POST finishes without an exception, whatever text the server
                // returned.
                Resultado = "OK";
            }
            catch (Exception ex)
            {
                Resultado = ex.ToString();
            }

            return Resultado;

        }
        public async Task<string> SincronizaTelefono(string Url, TelefonosModel _telefono)
        {
            string Resultado = "";
            HttpHelper httpHelper = new HttpHelper();
            try
            {
                Resultado = await httpHelper.PostJsonStringAsync<TelefonosModel>(Url + "/api/GrabaTelefono", _telefono);

                if (Resultado == "Created")
                {
                    // The phone record is marked by NUMERO_TELEFONO alone.
                    await Database.TelefonoSincronizado(_telefono.NUMERO_TELEFONO);
                }
                // As in SincronizaGestion, any POST that finishes without an exception returns
                // "OK", so SincronizarTodo moves on to the next phone.
                Resultado = "OK";
            }
            catch (Exception ex)
            {
                Resultado = ex.ToString();
            }

            return Resultado;

        }



    }
}
