/*
 * Loads, searches and refreshes two lists from the local database: route sheets (HojaRuta) and
 * portfolio records (Cartera). IsToggled decides which list the search and refresh commands act
 * on. Each load or search builds a new ObservableCollection and assigns it to the bound property
 * in one step. CargaCartera and CargaHoja also switch the two visibility flags so that only the
 * list just loaded is shown. The search command never touches those flags. Single records are
 * fetched by invoice through the two Selecciona methods.
 */
using VelroTia.Helpers;
using VelroTia.Models;
using VelroTia.Services;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace VelroTia.ViewModels
{
    public class CarteraViewModel : MainPageViewModel
    {
        private ObservableCollection<CarteraModel> _cartera;
        private ObservableCollection<HojaModel> _hojaruta;
        private bool _isRefresh;
        private bool _isToggled;
        private bool _carteraVisible;
        private bool _hojaVisibile;

        public ICommand SearchCommand { get; set; }
        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// False sends search and refresh to the route-sheet list; true sends them to the portfolio
        /// list.
        /// </summary>
        public bool IsToggled
        {
            get
            {
                return _isToggled;
            }
            set
            {
                _isToggled = value;
                OnPropertyChanged("IsToggled");
            }
        }

        /// <summary>
        /// The refresh command only ever sets this to false, and only after the reload has been
        /// awaited.
        /// </summary>
        public bool IsRefresh
        {
            get
            {
                return _isRefresh;
            }
            set
            {
                _isRefresh = value;
                OnPropertyChanged("IsRefresh");
            }
        }

        /// <summary>
        /// CarteraVisible and HojaVisible are always set together by the load methods, one true and
        /// the other false.
        /// </summary>
        public bool CarteraVisible
        {
            get
            {
                return _carteraVisible;
            }
            set
            {
                _carteraVisible = value;
                OnPropertyChanged("CarteraVisible");
            }
        }
        public bool HojaVisible
        {
            get
            {
                return _hojaVisibile;
            }
            set
            {
                _hojaVisibile = value;
                OnPropertyChanged("HojaVisible");
            }
        }

        public ObservableCollection<CarteraModel> Cartera
        {
            get
            {
                return _cartera;
            }
            set
            {

                _cartera = value;
                OnPropertyChanged("Cartera");
            }
        }
        public ObservableCollection<HojaModel> HojaRuta
        {
            get
            {
                return _hojaruta;
            }
            set
            {

                _hojaruta = value;
                OnPropertyChanged("HojaRuta");
            }
        }


        //Constructor
        public CarteraViewModel()
        {
            // The search text is upper-cased and trimmed before the query runs, so " perez " is
            // looked up as "PEREZ".
            SearchCommand = new Command<object>(async (param) =>
            {
                if (!IsToggled)
                {
                    // The results are collected in a local collection and assigned once, so the
                    // view is notified a single time and not once per row.
                    var hoja_filtrada_OBCO = new ObservableCollection<HojaModel>();
                    var HR = await App.Database.ObtenerHojaNombre(param.ToString().ToUpper().Trim());
                    foreach (var item in HR)
                    {
                        hoja_filtrada_OBCO.Add(item);
                    }
                    HojaRuta = hoja_filtrada_OBCO;
                }
                else
                {
                    var cartera_filtrada_OBCO = new ObservableCollection<CarteraModel>();
                    var CA = await App.Database.ObtenerCarteraNombre(param.ToString().ToUpper().Trim());
                    foreach (var item in CA)
                    {
                        cartera_filtrada_OBCO.Add(item);
                    }
                    Cartera = cartera_filtrada_OBCO;
                }
               
            });

            // The list is reloaded in full; no search filter is applied.
            RefreshCommand = new Command(async () =>
            {
                if (! IsToggled)
                {
                    await CargaHoja();
                    // IsRefresh stays true until the new list has been assigned.
                    IsRefresh = false;
                }
                else
                {
                    await CargaCartera();
                    IsRefresh = false;
                }
            });
        }

        //Metodos
        public async Task <String> CargaCartera()
        {
            // The flags change before the database await, so the portfolio list is shown with its
            // old contents while loading.
            HojaVisible = false;
            CarteraVisible = true;

            // The row count is returned as text, e.g. 12 rows gives "12" and an empty table gives
            // "0".
            int Contador = 0;
            var cartera_OBCO = new ObservableCollection<CarteraModel>();
            var CA  = await App.Database.ObtenerCarteraCompleta();
            foreach (var item in CA)
            {
                cartera_OBCO.Add(item);
                Contador = Contador + 1;
            }
            Cartera = cartera_OBCO;

            return Contador.ToString();
        }

        public async Task<String> CargaHoja()
        {
            // Mirrors CargaCartera for route sheets: it switches visibility first, then replaces
            // HojaRuta and returns the count as text.
            HojaVisible = true;
            CarteraVisible = false;

            int Contador = 0;
            var hoja_OBCO = new ObservableCollection<HojaModel>();
            var HR = await App.Database.ObtenerHojasRuta();
            foreach (var item in HR)
            {
                hoja_OBCO.Add(item);
                Contador = Contador + 1;
            }
            HojaRuta = hoja_OBCO;

            return Contador.ToString();
        }
        /// <summary>
        /// Looks up one portfolio record by invoice code and returns whatever the database gives
        /// back, without touching Cartera.
        /// </summary>
        public async Task<CarteraModel> SeleccionaCartera(string _factura)
        {
            CarteraModel Res = await App.Database.ObtenerCartera(_factura);
            return Res;
        }
        /// <summary>
        /// Same lookup for a route sheet, by invoice code.
        /// </summary>
        public async Task<HojaModel> SeleccionHoja(string _factura)
        {
            HojaModel Res = await App.Database.ObtenerHR(_factura);
            return Res;
        }
    }
}
