/*
 * Code-behind for a page with two actions: synchronizing all data with a server, and emailing a
 * copy of the local database. Each time the page appears it creates a new SincronizaViewModel and
 * binds it, and the sync handler reads that same field. The sync button runs its checks in order:
 * power-saving mode first, then the stored "IP" property and connectivity to it, and only then the
 * full sync. The backup button attaches the local database file to a prefilled email.
 */
using VelroTia.Services;
using VelroTia.ViewModels;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SincronizaView : ContentPage
    {
        /// <summary>
        /// Null until OnAppearing runs, so the click handler depends on the page having appeared
        /// first.
        /// </summary>
        public SincronizaViewModel SincronizaViewModel;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Replaces any earlier view model, so each appearance starts with fresh state.
            SincronizaViewModel = new SincronizaViewModel();
            BindingContext = SincronizaViewModel;
        }
        public SincronizaView()
        {
            InitializeComponent();
        }

        private async void BtnSincronizatodo_OnClicked(object sender, EventArgs e)
        {
            if (SincronizaViewModel.ModoAhorro())
            {
                await DisplayAlert("Error", "Para poder continuar, debe apagar el modo ahorro de energia"  , "OK");
            }
            else
            {
                // Without the "IP" application property there is no server to reach.
                if (Application.Current.Properties.ContainsKey("IP") && SincronizaViewModel.CheckInternet(Application.Current.Properties["IP"].ToString()))
                {
                    string res = await SincronizaViewModel.SincronizarTodo();
                    // Only the exact string "OK" counts as success; any other returned text is
                    // shown as the error message.
                    if (res == "OK")
                    {
                        await DisplayAlert("Exito", "Se ha sincronizado Correctamente", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Error", res, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "No existe conectividad con el servidor", "OK");
                }
            }

        }

        private async void BtnRespaldo_OnClicked(object sender, EventArgs e)
        {
            EmailMessage mensaje = new EmailMessage()
            {
                Body = "",
                BodyFormat = EmailBodyFormat.PlainText,
                Subject = "Respaldo DB" + Application.Current.Properties["UserGlobal"].ToString(),
                To = { "respaldos@soporte.example" }
            };
            // DependencyService resolves the platform's IFileHelper, which turns the file name
            // into a device-local path.
            string dbPath = DependencyService.Get<IFileHelper>().GetLocalFilePath("cobrax.db3");
            mensaje.Attachments.Add(new EmailAttachment(dbPath));
            // Opens the device's mail composer with the attachment, so the user still chooses
            // whether to send.
            await Email.ComposeAsync(mensaje);
        }
    }
}
