/*
 * Shows a collector's completed field records as numbered pins on a Google map for a chosen date
 * range. When the page appears, it builds a fresh view model, loads the user list and centres the
 * map on the device's position. When the button is pressed, it checks several conditions in turn:
 * the power-saving mode, the picker selection, the stored IP key and internet access. It then asks
 * the view model to load records from the server at that IP. Each record with a latitude becomes a
 * pin whose icon colour shows whether it is the first, last, a middle or a verification record.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using VelroTia.ViewModels;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Convert = System.Convert;

namespace VelroTia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapaGestionesView : ContentPage {
        /// <summary>
        /// Replaced on every appearance of the page; the click handler reads it for the checks, the
        /// query and the loaded list.
        /// </summary>
        public MapaGestionesViewModel MapaGestionesViewModel;

        public MapaGestionesView() {
            InitializeComponent();
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            // Each appearance builds a new view model and rebinds the page, so loaded records from
            // an earlier visit are not reused, while pins already on the map stay until the next
            // search clears them.
            MapaGestionesViewModel = new MapaGestionesViewModel();
            BindingContext = MapaGestionesViewModel;
            // Users are loaded before the location is requested, so the picker can fill even if
            // getting the position takes longer.
            await MapaGestionesViewModel.CargaUsuarios();
            Xamarin.Essentials.Location current = await MapaGestionesViewModel.ObtenerUbicacionActual();
            // With the location off there is no position to centre on.
            if (current != null) {
                MapView.MoveToRegion(
                    MapSpan.FromCenterAndRadius(
                        new Position(current.Latitude,current.Longitude),
                        Distance.FromKilometers(10)));
            }
        }

        private async void BtnVer_OnClicked(object sender, EventArgs e) {
            // Power-saving mode is checked first, so it blocks the search even before a collector
            // is chosen.
            if (MapaGestionesViewModel.ModoAhorro()) {
                await DisplayAlert("Error", "Para poder continuar, debe apagar el modo ahorro de energia", "OK");
            }
            else if (pkCobrador.SelectedItem != null) {
                // Pins and their count are cleared before the IP and connectivity checks, so the
                // map empties even when loading then stops with an error.
                MapView.Pins.Clear();
                lblnumGest.Text = "";
                string ip = "";
                int p = 0;
                // The server address comes from the app's persisted properties under the key "IP";
                // without it no request is made.
                if (Application.Current.Properties.ContainsKey("IP")) {
                    ip = Application.Current.Properties["IP"].ToString();
                    if (MapaGestionesViewModel.CheckInternet(ip)) {
                        // Dates are sent as yyyy-MM-dd strings, and the view model returns the
                        // literal "OK" on success or a message that is shown to the user as is.
                        var respuesta = await MapaGestionesViewModel.ConsultarDatos(
                        ip + "/api/",
                        pkCobrador.SelectedItem.ToString(),
                        fchIni.Date.ToString("yyyy-MM-dd"),
                        fchFin.Date.ToString("yyyy-MM-dd")
                    );
                        if (respuesta != "OK") {
                            await DisplayAlert("Error", respuesta, "OK");
                        }
                        else if (MapaGestionesViewModel.ListaRealizadasModels.Count > 0) {
                            foreach (var model in MapaGestionesViewModel.ListaRealizadasModels) {
                                // Records with a zero latitude are skipped and not counted, so p
                                // numbers only the geolocated ones; with four records where the
                                // second has LAT 0, the pins are numbered 1, 2 and 3.
                                if (model.LAT != 0) {
                                    p++;
                                    var position = new Position(Convert.ToDouble(model.LAT), Convert.ToDouble(model.LNG));
                                    if (model.GESTION != "VERIF. CAMPO") {
                                        // The first geolocated record gets the first colour code;
                                        // with a single geolocated record this branch wins over
                                        // the last-record check.
                                        if (p == 1) {
                                            // The pin number p is put into the icon request, so
                                            // the icons show the record order, and one icon stream
                                            // is fetched per pin.
                                            var pin = new Pin {
                                                Label = model.CLIENTE,
                                                Position = position,
                                                Address = model.GESTION + " " + model.FECHA_ADICION,
                                                Icon = BitmapDescriptorFactory.FromStream
                                                    (
                                                        MapaGestionesViewModel.GetStreamFromUrl("https://chart.apis.google.com/chart?chst=d_map_pin_letter&chld=" + p + "|fef85c|000000"), ""
                                                    )
                                            };
                                            MapView.Pins.Add(pin);
                                        }
                                        else if (MapaGestionesViewModel.ListaRealizadasModels.Count(m => m.LAT != 0) - p == 0) {
                                            var pin = new Pin {
                                                Label = model.CLIENTE,
                                                Position = position,
                                                Address = model.GESTION + " " + model.FECHA_ADICION,
                                                Icon = BitmapDescriptorFactory.FromStream
                                                    (
                                                        MapaGestionesViewModel.GetStreamFromUrl("https://chart.apis.google.com/chart?chst=d_map_pin_letter&chld=" + p + "|f91000|000000"), ""
                                                    )
                                            };
                                            MapView.Pins.Add(pin);
                                        }
                                        else {
                                            var pin = new Pin {
                                                Label = model.CLIENTE,
                                                Position = position,
                                                Address = model.GESTION + " " + model.FECHA_ADICION,
                                                Icon = BitmapDescriptorFactory.FromStream(
                                                    MapaGestionesViewModel.GetStreamFromUrl("https://chart.apis.google.com/chart?chst=d_map_pin_letter&chld=" + p + "|20fe39|000000"), ""
                                                )
                                            };
                                            MapView.Pins.Add(pin);
                                        }
                                    }
                                    else {
                                        // Verification records always get their own colour
                                        // whatever their position, and their address holds only
                                        // the record type, without the date.
                                        var pin = new Pin {
                                            Label = model.CLIENTE,
                                            Position = position,
                                            Address = model.GESTION,
                                            Icon = BitmapDescriptorFactory.FromStream(
                                                MapaGestionesViewModel.GetStreamFromUrl("https://chart.apis.google.com/chart?chst=d_map_pin_letter&chld=" + p + "|1ef6fe|000000"), ""
                                            )
                                        };
                                        MapView.Pins.Add(pin);
                                    }
                                    // Rewritten on each pin, so it ends showing the number of
                                    // geolocated records.
                                    lblnumGest.Text = p.ToString("D");
                                    // The map is recentred on every pin, so it ends centred on the
                                    // last geolocated record with a 10 km radius.
                                    MapView.MoveToRegion(
                                        MapSpan.FromCenterAndRadius(
                                            new Position(Convert.ToDouble(model.LAT), Convert.ToDouble(model.LNG)),
                                            Distance.FromKilometers(10)));
                                }
                            }
                        }
                        else {
                            // Reached only when the server answered "OK" but returned an empty
                            // list.
                            await DisplayAlert("Advertencia", "El usuario tiene 0 Gestiones y Verificaciones con Georeferencia", "OK");
                        }
                    }
                    else {
                        await DisplayAlert("Error", "No tiene conectividad a internet", "OK");
                    }
                }
                else {
                    await DisplayAlert("Error", "No tiene la llave llamada IP", "OK");
                }
            }
            else {
                await DisplayAlert("Error", "Debe seleccionar un Gestor", "OK");
            }
        }
    }
}
