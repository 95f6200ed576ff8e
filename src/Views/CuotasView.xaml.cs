/*
 * Page that loads and saves instalments ("cuotas") through CuotasViewModel. Each time it appears,
 * it builds a fresh view model, binds it and loads data for the value stored under "GlobalFac" in
 * the application properties. If the load returns "0", it warns and leaves the page; otherwise it
 * sizes the grid to its rows. Saving needs a phone number and closes the page only when
 * ActualizaCuotas reports success.
 */
using VelroTia.ViewModels;
using System;
using System.Net.Http;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CuotasView : ContentPage
    {
        /// <summary>
        /// Replaced on every OnAppearing, so a reference kept from an earlier appearance points to
        /// a stale view model.
        /// </summary>
        public CuotasViewModel CuotasViewModel;

        public CuotasView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            CuotasViewModel = new CuotasViewModel();
            BindingContext = CuotasViewModel;

            // The Properties indexer throws if "GlobalFac" is absent, and this async void method
            // has no catch around it.
            var rs = await CuotasViewModel.cargaCuotas(Application.Current.Properties["GlobalFac"].ToString());

            if (rs == "0")
            {
                await DisplayAlert("Advertencia", $"El cliente no cumple la politica para diferir (REVISAR ESTADO DE CUENTA), o ya se le realizo el Diferimiento", "OK");
                SendBackButtonPressed();
                // Returning here keeps AltoGrilla from running after the page has been dismissed.
                return;
            }
            AltoGrilla();
        }

        private async void BtnGraba_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Only the phone field is checked; the email text goes to ActualizaCuotas as it
                // is, even empty or null.
                if(!string.IsNullOrEmpty(txtCelular.Text)){
                var rspCu = await CuotasViewModel.ActualizaCuotas(txtEmail.Text,txtCelular.Text);
                
                    if (rspCu == true)
                    {
                        await DisplayAlert("Exito", "Las cuotas fueron grabadas exitosamente, grabe la gestion para finalizar el proceso.", "OK");
                        SendBackButtonPressed();
                    }
                    else
                    {
                        await DisplayAlert("Error", "Hubo un error, intente nuevamente", "OK");
                        // The page stays open on failure so the user can retry.
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Debe ingresar por lo menos el numero celular de contacto", "OK");
                }

            }
            catch (Exception o)
            {
                Console.WriteLine(o);
                await DisplayAlert("Error", o.Message, "OK");
            }
        }
        private void AltoGrilla()
        {
            // Makes the grid tall enough for every loaded row, e.g. 5 records × RowHeight 40 +
            // HeaderRowHeight 50 = 250. It relies on the records already being loaded.
            var altoGrilla = dataGrid.View.Records.Count * dataGrid.RowHeight + dataGrid.HeaderRowHeight;
            dataGrid.HeightRequest = altoGrilla;
        }

        private void Btncancela_OnClicked(object sender, EventArgs e)
        {
               SendBackButtonPressed();
        }
    }
}
