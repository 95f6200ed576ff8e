/*
 * Lists the verificaciones stored in App.Database and refreshes them from the server.
 * SincronizaVerificaciones first downloads and unzips an image archive for the user, then fetches
 * the verificacion list as JSON, saves each row and reloads Verificaciones. SearchCommand and
 * RefreshCommand replace the list from local queries.
 */
using VelroTia.Helpers;
using VelroTia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelroTia.ViewModels
{
    public class VerificacionesViewModel : BaseViewModel
    {
        private bool _isRefresh;
        public ICommand SearchCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public bool IsRefresh
        {
            get => _isRefresh;
            set
            {
                _isRefresh = value;
                OnPropertyChanged("IsRefresh");
            }
        }
        public ObservableCollection<VerificacionesModel> Verificaciones
        {
            get => _verificaciones;
            set
            {
                _verificaciones = value;
                OnPropertyChanged("Verificaciones");
            }
        }
        private ObservableCollection<VerificacionesModel> _verificaciones;

        public VerificacionesViewModel()
        {
            // The search text is upper-cased and trimmed before the query, so " abc " is looked up
            // as "ABC".
            SearchCommand = new Command(async (param) =>
            {
                ObservableCollection<VerificacionesModel> verificaciones_Filtradas_OBCO = new ObservableCollection<VerificacionesModel>();
                var lstVerificaciones = await App.Database.ObtenerVerificacionesNombre(param.ToString().ToUpper().Trim());
                foreach (var item in lstVerificaciones)
                {
                    verificaciones_Filtradas_OBCO.Add(item);
                }
                Verificaciones = verificaciones_Filtradas_OBCO;
            });
            // Only clears IsRefresh after reloading; it never sets it to true itself.
            RefreshCommand = new Command(async () =>
            {
                await CargaVerificaciones();
                IsRefresh = false;
            });
        }
        /// <summary>
        /// Returns the number of rows loaded as text, "0" when there are none.
        /// </summary>
        public async Task<string> CargaVerificaciones()
        {
            int _contador = 0;
            var lstVerificaciones = await App.Database.ObtenerVerificaciones();
            ObservableCollection<VerificacionesModel> verificaciones_OBCO = new ObservableCollection<VerificacionesModel>();
            foreach (var item in lstVerificaciones)
            {
                verificaciones_OBCO.Add(item);
                _contador++;
            }
            Verificaciones = verificaciones_OBCO;
            return _contador.ToString();
        }
        /// <summary>
        /// _url is joined directly to the path, so it must end with a slash: a base ending in "api"
        /// would request "apiverificaciones/". The user name is upper-cased in both requests.
        /// </summary>
        public async Task<string> SincronizaVerificaciones(string _url, string _user)
        {
            IsBusy = true;
            var rsp = "";
            try
            {
                var service = new HttpHelper();
                var _serviceDownload = new DownloadHttpHelper();
                // A failure in the download or the unzip stops the method before any verificacion
                // is saved.
                byte[] _result = await _serviceDownload.DownloadImageAsync(_url + "ImgVerif/" + _user.ToUpper());
                await _serviceDownload.UnzipVerif(_result);
                var rsp1 = await service.GetRestServiceDataAsync(_url + "verificaciones/" + _user.ToUpper());
                List<VerificacionesModel> ListVerificaciones = JsonConvert.DeserializeObject<List<VerificacionesModel>>(rsp1);
                // Rows are saved one at a time; if one save throws, the rows before it stay stored
                // and the exception text is returned. A JSON body of null deserializes to null and
                // also ends in the catch.
                foreach (var item_verifi in ListVerificaciones)
                {
                    await App.Database.GrabaVerificacion(item_verifi);
                }
                rsp = "DATOS SINCRONIZADOS EXITOSAMENTE";
                await CargaVerificaciones();
                IsBusy = false;
                return rsp;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                return ex.ToString();
            }           
        }
    }
}
