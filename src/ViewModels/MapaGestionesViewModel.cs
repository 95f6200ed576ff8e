/*
 * Supports a map of completed visits. It reads the device position into Latitud, Longitud and a
 * "lat,lon" string, and lists collectors from the local database for selection. It also fetches
 * one collector's visits for a date range from REST, and offers a static helper that downloads a
 * marker image and returns it enlarged threefold as PNG. The methods share no state beyond the
 * bound properties, so the view decides when each runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelroTia.Models;
using VelroTia.Helpers;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using Android.Graphics;
using Xamarin.Essentials;

namespace VelroTia.ViewModels
{
    public class MapaGestionesViewModel : BaseViewModel
    {
        private Double _latitud;
        private Double _longitud;
        private String _coorini;
        private List<String> _cobradores;
        private List<RealizadasModel> _listaRealizadasModels;
        public List<RealizadasModel> ListaRealizadasModels
        {
            get => _listaRealizadasModels;
            set
            {
                _listaRealizadasModels = value;
                OnPropertyChanged("ListaRealizadasModels");
            }
        }
        public List<string> Cobradores
        {
            get => _cobradores;
            set
            {
                _cobradores = value;
                OnPropertyChanged("Cobradores");
            }
        }
        public String Coorini
        {
            get => _coorini;
            set
            {
                _coorini = value;
                OnPropertyChanged("Coorini");
            }
        }
        public Double Longitud
        {
            get => _longitud;
            set
            {
                _longitud = value;
                OnPropertyChanged("Longitud");
            }
        }
        public Double Latitud
        {
            get => _latitud;
            set
            {
                _latitud = value;
                OnPropertyChanged("Latitud");
            }
        }
        public MapaGestionesViewModel()
        {

        }

        public async Task CargaUbicacion()
        {
            // If the location comes back null, reading Latitude throws and, with no catch here,
            // the exception reaches the caller.
            Location location = await ObtenerUbicacionActual();
            // Latitud and Longitud are set before Coorini because the string is built from them.
            // For example, 10.5 and -66.9 give "10.5,-66.9", where a comma-decimal culture would
            // have produced "10,5,-66,9".
            Latitud = location.Latitude;
            Longitud = location.Longitude;
            // The invariant culture keeps the decimal separator a dot, apart from the comma
            // between the two.
            Coorini = Latitud.ToString(CultureInfo.InvariantCulture) + "," + Longitud.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Builds the name list in the order the database returns it and assigns a new list, so the
        /// picker gets one change notification.
        /// </summary>
        public async Task CargaUsuarios()
        {
            List<UsersModel> _usu = await App.Database.ObtenerCobradores();
            List<string> _cob = new List<string>();
            foreach (UsersModel _usuario in _usu)
            {
                _cob.Add(_usuario.USUARIO_ORACLE);
            }
            Cobradores = _cob;
        }

        /// <summary>
        /// Fetches the visits of one collector between two dates; the dates go into the URL path
        /// exactly as given. Returns "OK", or the error's message.
        /// </summary>
        public async Task<String> ConsultarDatos(String UriBase, String Gestor, String fchIni, String fchFin)
        {
            IsBusy = true;
            String respuesta = "OK";
            HttpHelper service = new HttpHelper();
            try
            {
                List<RealizadasModel> _realizadas = new List<RealizadasModel>();
                // With Gestor "ab1" the path is "gestionesrango/AB1/" followed by fchIni, "/" and
                // fchFin; the collector is uppercased but the dates are not touched.
                List<RealizadasModel> _realizadasOBC = JsonConvert.DeserializeObject<List<RealizadasModel>>(await service.GetRestServiceDataAsync(UriBase + "gestionesrango/" + Gestor.ToUpper() + "/" + fchIni + "/" + fchFin));
                foreach (RealizadasModel rlz in _realizadasOBC)
                {
                    _realizadas.Add(rlz);
                }
                // On failure this line is skipped, so the previous list stays on the map.
                ListaRealizadasModels = _realizadas;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                respuesta = ex.Message;
            }
            // Reached on both paths because the catch absorbs every exception.
            IsBusy = false;
            return respuesta;
        }


        public static Stream GetStreamFromUrl(string url)
        {
            byte[] imageData = null;
            // VELROTIA_GRAFICOS, where set, names another server for the pin icons.
            url = url.Replace("https://chart.apis.google.com", Environment.GetEnvironmentVariable("VELROTIA_GRAFICOS") ?? "https://chart.apis.google.com");

            using (var wc = new System.Net.WebClient())
            {
                // The download is synchronous, so the calling thread waits until the image
                // arrives.
                imageData = wc.DownloadData(url);
            }
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Each side is tripled: a 20 by 30 image becomes 60 by 90, nine times the pixels.
            Bitmap resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, bitmap.Width * 3, bitmap.Height * 3, true);

            using (MemoryStream ms = new MemoryStream())
            {
                resizedBitmap.Compress(Bitmap.CompressFormat.Png, 0, ms);
                imageData = ms.ToArray();
            }
            // Both bitmaps are recycled only after Compress has copied the pixels into the byte
            // array.
            bitmap.Recycle();
            resizedBitmap.Recycle();

            // The returned stream wraps a fresh array at position zero and belongs to the caller.
            return new MemoryStream(imageData);
        }
    }
}
