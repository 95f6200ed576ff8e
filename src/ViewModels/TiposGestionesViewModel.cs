/*
 * Backs a list of gestion types read from App.Database. CargaGestiones loads all of them,
 * SearchCommand loads those matching the command parameter, and RefreshCommand reloads the full
 * list while IsRefresh is true. The constructor loads nothing, so TiposGestiones stays null until
 * one of these runs.
 */
using VelroTia.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelroTia.ViewModels
{
    public class TiposGestionesViewModel : BaseViewModel
    {
        private ObservableCollection<TiposGestionesModel> _tiposGestiones;
        private bool _isRefresh;
        public ObservableCollection<TiposGestionesModel> TiposGestiones
        {
            get => _tiposGestiones;
            set
            {
                _tiposGestiones = value;
                OnPropertyChanged("TiposGestiones");
            }
        }
        public bool IsRefresh
        {
            get => _isRefresh;
            set
            {
                _isRefresh = value;
                OnPropertyChanged("IsRefresh");
            }
        }
        public ICommand SearchCommand { get; set; }
        public ICommand RefreshCommand { get; set; }

        public TiposGestionesViewModel()
        {
            // Each search builds a new collection and assigns it whole, so the bound list gets one
            // property change instead of one per item. The parameter is passed on as is, with no
            // trimming or case change.
            SearchCommand = new Command(async (param) =>
            {
                ObservableCollection<TiposGestionesModel> tiposGestiones_filtrados_OBCO = new ObservableCollection<TiposGestionesModel>();
                var lstGestiones = await App.Database.BuscarTiposGestiones(param.ToString());
                foreach (var item in lstGestiones)
                {
                    tiposGestiones_filtrados_OBCO.Add(item);
                }
                TiposGestiones = tiposGestiones_filtrados_OBCO;
            });
            RefreshCommand = new Command(async() =>
            {
                // IsRefresh is set before the load and cleared after it, so a bound refresh
                // indicator shows for as long as the load takes.
                IsRefresh = true;
                await CargaGestiones();
                IsRefresh = false;
            });
        }
        public async Task CargaGestiones()
        {
            var lstGestiones = await App.Database.ObtenerTiposGestiones();
            ObservableCollection<TiposGestionesModel> tiposGestiones_OBCO = new ObservableCollection<TiposGestionesModel>();
            foreach (var item in lstGestiones)
            {
                tiposGestiones_OBCO.Add(item);
            }
            TiposGestiones = tiposGestiones_OBCO;
        }
    }
}
