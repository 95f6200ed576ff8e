/*
 * Code-behind for a compiled XAML page whose two click handlers push other pages onto the
 * navigation stack, so going back returns here.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupervisionView
    {
        public SupervisionView()
        {
            InitializeComponent();
        }

        async void Btnindicadores_OnClicked(object sender, EventArgs e)
        {
            // PushAsync needs this page to be hosted inside a NavigationPage.
            await Navigation.PushAsync(new IndicadoresView());
        }

        async void Btngestionesmapa_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MapaGestionesView());
        }
    }
}
