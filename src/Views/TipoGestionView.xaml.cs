/*
 * Page that lists management types and returns the chosen one: each time it appears it binds a
 * fresh TiposGestionesViewModel and awaits its loading, and a selection stores the item's name and
 * code in Application.Current.Properties, then closes the modal page.
 */
using System;
using VelroTia.Models;
using VelroTia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipoGestionView : ContentPage
    {
        public TiposGestionesViewModel TiposGestionesViewModel;

        public TipoGestionView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A new view model on every appearance means the list is reloaded whenever the page
            // comes back into view.
            TiposGestionesViewModel = new TiposGestionesViewModel();
            this.BindingContext = TiposGestionesViewModel;

            await TiposGestionesViewModel.CargaGestiones();
          
        }

        private void TiposGestioneslistview_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                TiposGestionesModel Obj = e.SelectedItem as TiposGestionesModel;

                // SelectedItem is null when the selection is cleared, so nothing is stored then.
                if (Obj == null)
                    return;

                // The choice is left in shared application properties under these two keys rather
                // than returned.
                Application.Current.Properties["AuxNomGestion"] = Obj.NOMBRE;
                Application.Current.Properties["AuxCodGestion"] = Obj.CODIGO;

                Navigation.PopModalAsync(true);

                SendBackButtonPressed();
                
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }

            
        }
    }
}
