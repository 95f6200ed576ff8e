/*
 * Lists clients from one of two sources, chosen by a switch, and opens a detail page for the
 * client the user taps. OnAppearing builds a fresh view model, binds it and loads the route sheet,
 * while the switch handler reloads either source and writes the returned text into the count
 * label. On selection the page checks whether the stored sync time falls on today. If it does not,
 * the user can keep the old data or wipe the local database and stored session keys and return to
 * MainPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelroTia.Models;
using VelroTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarteraView : ContentPage
    {
        /// <summary>
        /// Set only in OnAppearing, so the selection and toggle handlers depend on the page having
        /// appeared first.
        /// </summary>
        public CarteraViewModel CarteraViewModel;

        public CarteraView()
        {
            InitializeComponent();
        }

        private async void CarteraListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                CarteraViewModel.IsBusy = true;
                // Only the date parts are compared, so a sync at 23:50 yesterday fails the check
                // at 00:10 today. A missing key makes the indexer throw, which lands in the catch
                // below.
                if (Convert.ToDateTime(Application.Current.Properties["HoraSincroniza"].ToString()).ToShortDateString() == DateTime.Now.ToShortDateString())
                {
                    // The switch state decides the expected item type, and the as cast yields null
                    // when the item is of the other model.
                    if (SwTipoCartera.IsToggled)
                    {
                        var item = e.SelectedItem as CarteraModel;
                        if (item != null)
                        {
                            await Navigation.PushAsync(new DatosClienteView(item), true);
                            CarteraViewModel.IsBusy = false;
                        }
                    }
                    else
                    {
                        var item = e.SelectedItem as HojaModel;
                        if (item != null)
                        {
                            await Navigation.PushAsync(new DatosClienteView(item), true);
                            CarteraViewModel.IsBusy = false;
                        }
                    }
                }
                else
                {
                    //limpiar datos
                     var answer = await DisplayAlert("Advertencia",
                        "Esta seguro que desea seguir usando una cartera anterior? Si presiona No, deberá descargarse nuevamente la cartera",
                        "Si", "No");

                     if (!answer)
                     {
                         // The wipe is awaited before the session keys are removed and the root
                         // page replaced, so the next start needs a fresh login and download.
                         await App.Database.EliminaBase();
                         Application.Current.Properties.Remove("loggin");
                         Application.Current.Properties.Remove("HoraSincroniza");
                         Application.Current.Properties.Remove("UserGlobal");
                         Application.Current.Properties.Remove("CodVenGlobal");
                         Application.Current.Properties.Remove("AuxUser");
                         // Replacing MainPage discards this page and its navigation stack.
                         Application.Current.MainPage = new MainPage();
                     }
                     else
                     {
                         // Answering Yes keeps the old data and follows the same path as a
                         // same-day sync.
                         if (SwTipoCartera.IsToggled)
                         {
                             var item = e.SelectedItem as CarteraModel;
                             if (item != null)
                             {
                                 await Navigation.PushAsync(new DatosClienteView(item), true);
                                 CarteraViewModel.IsBusy = false;
                             }
                         }
                         else
                         {
                             var item = e.SelectedItem as HojaModel;
                             if (item != null)
                             {
                                 await Navigation.PushAsync(new DatosClienteView(item), true);
                                 CarteraViewModel.IsBusy = false;
                             }
                         }
                     }             
                }                             
                // A selection with no item, or one of the other list, opens nothing.
                CarteraViewModel.IsBusy = false;
            }
            catch (Exception ex)
            {
                // Busy is cleared before the alert, which shows the full exception text.
                CarteraViewModel.IsBusy = false;
                await DisplayAlert("Error", ex.ToString(), "OK");
            }
        }

        private async void Cell_OnAppearing(object sender, EventArgs e)
        {
            // Each cell starts 100 units to the left and transparent.
            var view = (sender as ViewCell).View;
            view.TranslationX = -100;
            view.Opacity = 0;
            // WhenAny resumes once the 250 ms slide ends, while the 500 ms fade keeps running.
            await Task.WhenAny(
                view.TranslateTo(0, 0, 250, Easing.SinIn),
                view.FadeTo(1, 500, Easing.BounceIn)
            );
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A new view model on every appearance, including the return from the detail page,
            // discards earlier state and resets the page to the route sheet.
            CarteraViewModel = new CarteraViewModel();
            BindingContext = CarteraViewModel;
           
                LblTipoCartera.Text = "Hoja de Ruta";
                CarteraViewModel.IsToggled = false;
                // The loader's returned string becomes the client count label.
                LblNumClientes.Text = await CarteraViewModel.CargaHoja();
        }

        private async void SwTipoCartera_OnToggled(object sender, ToggledEventArgs e)
        {
            // The search text is cleared so a filter typed for one source does not carry over to
            // the other.
            SearchNombre.Text = "";
            if (SwTipoCartera.IsToggled)
            {
                LblTipoCartera.Text = "Cartera";

                LblNumClientes.Text = await CarteraViewModel.CargaCartera();

            }
            else
            {
                LblTipoCartera.Text = "Hoja de Ruta";
                LblNumClientes.Text = await CarteraViewModel.CargaHoja();
            }
        }
    }
}
