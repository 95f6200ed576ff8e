/*
 * Refreshes indicator data: the local indicator table is emptied and refilled from the REST list.
 * It is then read back through a query picked by the person type stored at login, and the result
 * is published as a bindable collection. The busy flag and the screen-on request are set for the
 * whole run and cleared in finally on both success and failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using VelroTia.Models;
using VelroTia.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace VelroTia.ViewModels
{
    public class IndicadoresViewModel : BaseViewModel
    {
        private ObservableCollection<IndicadoresModel> _indicadores;
        public ObservableCollection<IndicadoresModel> Indicadores
        {
            get => _indicadores;
            set
            {
                _indicadores = value;
                OnPropertyChanged("Indicadores");
            }
        }
        public async Task<String> SincronizaIndicadores(String UriBase)
        {
            // The screen stays on while the indicators download.
            DeviceDisplay.KeepScreenOn = true;
            IsBusy = true;
            try
            {
                // The table is emptied before the download, so if the request or parsing fails
                // afterwards it stays empty until the next successful run.
                await App.Database.VaciarTablaIndicadores();

                HttpHelper service = new HttpHelper();
                // UriBase is joined directly to the path, so it must end with its own separator.
                List<IndicadoresModel> _indicadoresFull = JsonConvert.DeserializeObject<List<IndicadoresModel>>(await service.GetRestServiceDataAsync(UriBase + "indicadores"));
                foreach (IndicadoresModel ind in _indicadoresFull)
                {
                    await App.Database.GrabaIndicadores(ind);
                }
                ObservableCollection<IndicadoresModel> _indicadores_OBCO = new ObservableCollection<IndicadoresModel>();
                List<IndicadoresModel> _indicadoresFullFilter = new List<IndicadoresModel>();
                // Only "SV" and "ST" select a query; a missing key or any other value leaves the
                // filter list empty, so Indicadores becomes an empty collection.
                if (Application.Current.Properties.ContainsKey("TipoPersGlobal"))
                {
                    if (Application.Current.Properties["TipoPersGlobal"].ToString() == "SV")
                    {
                        _indicadoresFullFilter = await App.Database.ObtenerIndicadoresCampo();
                    }
                    else if (Application.Current.Properties["TipoPersGlobal"].ToString() == "ST")
                    {
                        _indicadoresFullFilter = await App.Database.ObtenerIndicadoresTotales();
                    }
                }
                foreach (IndicadoresModel ind in _indicadoresFullFilter)
                {
                    _indicadores_OBCO.Add(ind);
                }
                Indicadores = _indicadores_OBCO;
                return "OK";
            }
            catch (Exception ex)
            {
                // Failures come back as the exception text instead of being thrown; callers
                // compare the result against "OK".
                return ex.ToString();
            }
            finally
            {
                IsBusy = false;
                DeviceDisplay.KeepScreenOn = false;
            }

        }
    }
}
