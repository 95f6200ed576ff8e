/*
 * Xamarin.Forms page that lists verification records and syncs them with a server. Each appearance
 * creates a new view model, binds it, and shows the text returned by its load call in a label.
 * Selecting a record opens its detail page. The sync button checks the network and the server
 * before syncing, then reports the outcome in an alert.
 */
using System;
using VelroTia.Models;
using VelroTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerificacionesView : ContentPage
    {
        /// <summary>
        /// Assigned only in OnAppearing; every handler below dereferences it, so they rely on the
        /// page having appeared first.
        /// </summary>
        public VerificacionesViewModel VerificacionesViewModel;
       
        public VerificacionesView()
        {
            InitializeComponent();
        }

        private async void VerificacionesListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = e.SelectedItem as VerificacionesModel;
                if (item != null)
                {
                    // The view model's busy flag is set only around the navigation call.
                    VerificacionesViewModel.IsBusy = true;
                    await Navigation.PushAsync(new DatosVerificacionView(item));
                    VerificacionesViewModel.IsBusy = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Replaced on each appearance, so returning from the detail page reloads the list from
            // scratch.
            VerificacionesViewModel = new VerificacionesViewModel();
            BindingContext = VerificacionesViewModel;
            LblNumClientes.Text = await VerificacionesViewModel.CargaVerificaciones();
        }

        private async void BtnSyncVerificaciones_OnClicked(object sender, EventArgs e)
        {
            var ip = "";
            var user = "";

            this.IsBusy = true;
            // Without a stored "IP" property there is no server to reach.
            if (Application.Current.Properties.ContainsKey("IP"))
                ip = Application.Current.Properties["IP"].ToString();
            // ip is still empty here when no "IP" property was stored.
            if (VerificacionesViewModel.CheckInternet(ip))
            {
                if (Application.Current.Properties.ContainsKey("AuxUser"))
                    user = Application.Current.Properties["AuxUser"].ToString();

                // If the property is missing, user stays empty and is passed on as is.
                if (VerificacionesViewModel.ServidorActivo(ip))
                {
                    // The stored value gets "/api/" appended, so "host" becomes "host/api/".
                    var cad = await VerificacionesViewModel.SincronizaVerificaciones(ip+"/api/", user);
                    // Busy is cleared before each alert in every branch, so the page is no longer
                    // busy while the dialog shows.
                    this.IsBusy = false;
                    await DisplayAlert("Información", cad, "OK");
                }
                else
                {
                    this.IsBusy = false;
                    await DisplayAlert("ERROR", "No tiene una conexion de datos", "OK");
                }
            }
            else
            {
                this.IsBusy = false;
                await DisplayAlert("ERROR", "Debe tener una conexion de red activa", "OK");
            }
        }

        private async void SearchNombre_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only clearing the text triggers a reload; the returned text is discarded and the
            // label keeps its earlier value.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                await VerificacionesViewModel.CargaVerificaciones();
            }
        }
    }
}
