using System;
using VelroTia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage {
        public ManagePageViewModel ManagePageViewModel;
        /// <inheritdoc />
        protected override void OnAppearing() {
            base.OnAppearing();
            // A new view model is built on every appearance, so returning from a pushed page
            // replaces the previous instance; click handlers read this field and rely on
            // OnAppearing having run first.
            ManagePageViewModel = new ManagePageViewModel();
            BindingContext = ManagePageViewModel;
        }

        public Page1() {
            InitializeComponent();
            // Version and sync time are only filled when both keys exist, so a missing sync time
            // also leaves the version label empty.
            if (Application.Current.Properties.ContainsKey("UserGlobal") &&
                Application.Current.Properties.ContainsKey("HoraSincroniza")) {
                lblnomUsua.Text = Application.Current.Properties["UserGlobal"].ToString();
                // Accedemos a la última fecha de sincronización
                appVersion.Text = AppInfo.VersionString;
                // Parsed with the current culture; a stored value written under a different date
                // format can throw here during construction.
                DateTime sincro = Convert.ToDateTime(Application.Current.Properties["HoraSincroniza"].ToString());
                // Day and month are not zero-padded, so 5 March 2024 at 14:07:09 shows as
                // "5/3/2024" followed by the culture's long time pattern.
                lblSyncTime.Text = sincro.Day.ToString() + "/" + sincro.Month.ToString() + "/" + sincro.Year.ToString() + " " + sincro.ToString("T");
            }

            // Esta condicion validara si el usuario logeado tiene el privilegio suficiente para mostrar el boton 
            // de manera visible, si no lo tiene, dicho boton se mantiene oculto
            if (Application.Current.Properties.ContainsKey("TipoPersGlobal")) {
                // Only the role codes "SV" and "ST" reveal the supervision button; any other value
                // keeps it hidden as declared in the XAML.
                if (Application.Current.Properties["TipoPersGlobal"].ToString() == "SV" ||
                    Application.Current.Properties["TipoPersGlobal"].ToString() == "ST") {
                    btnindicadores.IsVisible = true;
                }
            }
        }

        //Evento que abre  el CarteraView
        private async void BtnGestiones_OnClicked(object sender, EventArgs e) {
            // The result is ignored, so navigation happens whether or not a location was
            // available.
            await accesoUbi();
            await Navigation.PushAsync(new CarteraView());
        }

        //Evento para cerrar sesion del usuario
        private async void BtnLogout_OnClicked(object sender, EventArgs e) {
            var answer =
                await DisplayAlert("Cerrar Sesion?", "Esta seguro que desea cerrar sesion?", "Si", "No");
            if (answer == true) {
                //Eliminar la base de datos
                await App.Database.EliminaBase();
                //Eliminar las variables que se recibieron al iniciar sesion
                Application.Current.Properties.Remove("loggin");
                // Only these keys are removed; "TipoPersGlobal" stays in Properties after logout.
                Application.Current.Properties.Remove("HoraSincroniza");
                Application.Current.Properties.Remove("UserGlobal");
                Application.Current.Properties.Remove("CodVenGlobal");
                Application.Current.Properties.Remove("AuxUser");

                // Replacing MainPage discards this navigation stack, so the user cannot go back
                // into the menu.
                Application.Current.MainPage = new MainPage();
            }
        }

        //Evento para mostrar las coordenadas de mi ubicación en Google Maps
        private async void SendLocation_OnClicked(object sender, EventArgs e) {
            // Mostramos mi ubicacion utilizando Google Maps
            Location location = null;
            try {
                location = await ManagePageViewModel.ObtenerUbicacionActual();
                await Launcher.TryOpenAsync(new Uri("https://www.google.com/maps/search/?api=1&query=" +
                                            location.Latitude + "," + location.Longitude));
            } catch(Exception exception) {
                // Any failure getting the current fix falls back to the last known location, which
                // can be null too.
                location = await ManagePageViewModel.ObtenerUltimaUbicacion();
                if (location != null) {
                    await Launcher.TryOpenAsync(new Uri("https://www.google.com/maps/search/?api=1&query=" +
                                                location.Latitude + "," + location.Longitude));
                } else {
                    await DisplayAlert("Error", "Debe Tener encendida la Ubicacion del teléfono", "OK");
                }
            }
        }

        private async void BtnVerificaciones_OnClicked(object sender, EventArgs e) {
            await accesoUbi();
            await Navigation.PushAsync(new VerificacionesView());
        }

        //Evento para realizar la sincronizacion de usuarios, clientes y gestiones
        private async void BtnSync_OnClicked(object sender, EventArgs e) {
            await Navigation.PushAsync(new SincronizaView());
        }

        /// <summary>
        /// Solicitar el acceso a la ubicacion
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> accesoUbi() {

            // Accede a la posicion en ese instante
            var posUser = await Geolocation.GetLastKnownLocationAsync();
            if(posUser != null) {
                return 1;
            }

            return 0;
        }

        //Evento para acceder al dashboard
        private async void Btnindicadores_OnClicked(object sender, EventArgs e) {
            // The dashboard opens only when power-saving mode is off.
            if(ManagePageViewModel.ModoAhorro()) {
                await DisplayAlert("Error", "Para poder continuar, debe apagar el modo ahorro de energia", "OK");
            } else {
                await Navigation.PushAsync(new SupervisionView());
            }
        }
    }
}
