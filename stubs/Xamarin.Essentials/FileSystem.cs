// Stand-in for Xamarin.Essentials FileSystem: the app's data folder is VELROTIA_DATOS, else
// VelroTia under the user's local application data; it is made when missing.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var datos = Environment.GetEnvironmentVariable("VELROTIA_DATOS");
                if (string.IsNullOrWhiteSpace(datos))
                {
                    datos = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelroTia");
                }
                Directory.CreateDirectory(datos);
                return datos;
            }
        }
    }
}
