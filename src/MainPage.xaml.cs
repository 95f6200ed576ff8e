/*
 * Login screen for the app. On each appearance it creates a fresh view model, binds it and writes
 * the server address into the application properties. The sync button checks power-saving mode,
 * network reachability, the server and the username, in that order, before syncing data for the
 * typed user. The login button works only after a sync has run in this page instance. A successful
 * login swaps the app's root page.
 */
using System;
using VelroTia.Views;
using VelroTia.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.Data;
namespace VelroTia
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public ViewModels.MainPageViewModel MainPageViewModel;
        /// <summary>
        /// Set by the sync handler once a sync call returns. It lasts for the life of this page
        /// instance, although OnAppearing replaces the view model each time.
        /// </summary>
        public bool Es_Sincronizado;
        public MainPage()
        {
            InitializeComponent();

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page keeps no reference to the previous view model, so any state held there is
            // not carried over after returning to this page.
            MainPageViewModel = new ViewModels.MainPageViewModel();
            BindingContext = MainPageViewModel;
            // The server address is rewritten on every appearance, so any other value stored under
            // "IP" is replaced when this page shows again. VELROTIA_IP, where set, names another
            // server.
            Application.Current.Properties["IP"] = Environment.GetEnvironmentVariable("VELROTIA_IP") ?? "http://203.0.113.10:5000";
        }
        private async void Button_OnClicked(object sender, EventArgs e)
        {
            if (MainPageViewModel.ModoAhorro())
            {
                await DisplayAlert("Error", "Para poder continuar, debe apagar el modo ahorro de energia", "OK");
            }
            else
            {
                // Stays empty if "IP" is absent, and the empty string is then passed to the checks
                // below.
                string ipServer = "";
                IsBusy = true;
                if (Application.Current.Properties.ContainsKey("IP"))
                {
                    ipServer = Application.Current.Properties["IP"].ToString();
                }

                // Each failed check shows its own alert, and no sync is attempted.
                if (MainPageViewModel.CheckInternet(ipServer))
                {
                    if (MainPageViewModel.ServidorActivo(ipServer))
                    {
                        if (!String.IsNullOrEmpty(txtUsuario.Text))
                        {
                            // The sync endpoint is the server base plus "/api/". The returned
                            // message is shown as is, and the page counts as synchronized whatever
                            // it says.
                            string msgSincroniza = await MainPageViewModel.SincronizaDatos(ipServer+ "/api/", txtUsuario.Text);
                            await DisplayAlert("Información", msgSincroniza, "OK");
                            // "G" is the general date and long time format in the current culture.
                            Application.Current.Properties["HoraSincroniza"] = DateTime.Now.ToString("G"); 
                            Es_Sincronizado = true;
                            txtUsuario.Text = "";

                        }
                        else
                        {
                            await DisplayAlert("Error", "Primero Ingrese su Usuario", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("ERROR", "No tiene una conexion de Datos activa", "OK");
                    }
                    // Clears the busy flag on every path inside the reachable-network branch.
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    await DisplayAlert("ERROR", "Debe tener una conexion de red activa", "OK");
                }
            }
        }

        private async void BtnIniciaSesion_OnClicked(object sender, EventArgs e)
        {
            if (Es_Sincronizado)
            {
                if (!String.IsNullOrEmpty(txtUsuario.Text) && !String.IsNullOrEmpty(txtPass.Text))
                {
                    // Both fields are trimmed first. An empty returned name means the login
                    // failed.
                    string nombre = await MainPageViewModel.LoginTask(txtUsuario.Text.Trim(), txtPass.Text.Trim());

                    if (nombre != "")
                    {
                        await DisplayAlert("Login Correcto", $"Bienvenido {nombre}. Acceso Concedido." , "OK");
                        NavigationPage page = new NavigationPage(new Views.Page1());
                        Application.Current.Properties["loggin"] = true;
                        // Replacing MainPage makes Page1 the new root, so the login page is no
                        // longer on the navigation stack.
                        Application.Current.MainPage = page;
                    }
                    else
                    {
                        await DisplayAlert("ERROR", "Usuario y Contraseña no coinciden, o aún no se ha sincronizado los Datos", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("ERROR", "El campo usuario o contraseña no pueden estar vacíos", "OK");
                }
            }
            else
            {
                await DisplayAlert("ERROR", "Aun no ha sincronizado los datos", "OK");
            }
        }
    }
}
