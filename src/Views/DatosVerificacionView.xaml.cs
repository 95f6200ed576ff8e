/*
 * Shows the details of one verification. The constructor stores the verification's voucher and
 * client person codes in the application properties before it creates the view model, then binds
 * the page to that view model and the details section to the verification itself. Choosing a photo
 * opens the Viewer page modally, and the verify button pushes VerificacionView.
 */
using System;
using VelroTia.Models;
using VelroTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatosVerificacionView : ContentPage
    {
        public DatosVerificacionViewModel DatosVerificacionViewModel;

        public DatosVerificacionView(VerificacionesModel verificacion)
        {
            InitializeComponent();
            // The view model reads both keys when it is made, to find the photos by voucher and
            // person; VerificacionView saves the verification under the same person.
            Application.Current.Properties["GlobalFacVer"] = verificacion.COD_COMPROBANTE;
            Application.Current.Properties["GlobalCodPersona"] = verificacion.COD_CLIENTEH;
            DatosVerificacionViewModel = new DatosVerificacionViewModel();
            BindingContext = DatosVerificacionViewModel;
            // The details section takes the verification model as its own context, so its bindings
            // read the verification's fields while the rest of the page binds to the view model.
            DatosVerificacion.BindingContext = verificacion;
        }

        private async void ListViewImagenes_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection, which comes when the selection is cleared, opens nothing.
            if (e.SelectedItem != null)
            {
                await Navigation.PushModalAsync(new Viewer(e.SelectedItem.ToString()));
            }
        }

        private async void BtnVerificar_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new VerificacionView());
        }
    }
}
