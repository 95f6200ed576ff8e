using System;
using VelroTia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Terminal;

namespace VelroTia.Terminal
{
    /// <summary>
    /// The head for this machine: what a phone's head does, on the terminal platform.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Preparar();
            Pantalla.Ejecutar(() => new App(), Console.In, Console.Out);
        }

        /// <summary>
        /// Starts the platform in the app's data folder and registers the head's file helper.
        /// </summary>
        public static void Preparar()
        {
            Forms.Init(FileSystem.AppDataDirectory);
            DependencyService.Register<IFileHelper, FileHelper>();
        }
    }
}
