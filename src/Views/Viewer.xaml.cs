/*
 * Shows one image full page; the constructor assigns the given path string to ImageViewer.
 */
using VelroTia.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Viewer : ContentPage
    {
        public Viewer(String Img)
        {
            InitializeComponent();
            ImageViewer.Source = Img;
        }
    }
}
