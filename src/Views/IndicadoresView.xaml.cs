using VelroTia.ViewModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicadoresView : ContentPage
    {
        public IndicadoresViewModel IndicadoresViewModel;
        public IndicadoresView()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            string ip="";
            base.OnAppearing();
            // Each appearance builds a new view model and rebinds the page to it, so nothing from
            // an earlier visit is carried over.
            IndicadoresViewModel = new IndicadoresViewModel();
            BindingContext = IndicadoresViewModel;
            // Without a stored "IP" entry the page shows the fresh view model and no sync is
            // attempted.
            if (Application.Current.Properties.ContainsKey("IP"))
            {
                ip = Application.Current.Properties["IP"].ToString();
                if (IndicadoresViewModel.CheckInternet(ip))
                {
                  // The stored address gets "/api/" appended to form the base for sync requests.
                  await  IndicadoresViewModel.SincronizaIndicadores(ip + "/api/");
                }
            }
        }
    }
}
