using VelroTia.Helpers;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewerDelete : ContentPage
    {
        public ViewerDelete(String Img)
        {
            InitializeComponent();
            ImageViewerDel.Source = Img;
        }

        private async void Btnborra_OnClicked(object sender, EventArgs e)
        {
            try
            {

                bool answer = await DisplayAlert("Confirmar!!", "Esta Seguro que desea BORRAR la imagen?", "Si", "No");
                if (answer)
                {
                    // The path is read before the source is cleared, since clearing it would lose
                    // the only copy of the file name; the source shows it as "File: path".
                    var Ruta = ImageViewerDel.Source.ToString().Replace("File:", "").Trim();
                    // The image is detached from the view first so the file is no longer shown
                    // when it is deleted.
                    ImageViewerDel.Source = "";
                    File.Delete(Ruta);
                    await App.Database.BorraImagen(Ruta);
                    // Leaves the page once the file and its database row are gone.
                    SendBackButtonPressed();
                }

               
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
