// Stand-in for Xam.Plugin.Media's camera: VELROTIA_CAMARA is the path of the picture the camera
// "takes" (unset: there is no camera). The picture is copied into the app's Pictures folder under
// the options' Name, as the phone saves a new photo.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camara();
    }

    class Camara : IMedia
    {
        static string Foto => Environment.GetEnvironmentVariable("VELROTIA_CAMARA");

        public bool IsCameraAvailable => !string.IsNullOrWhiteSpace(Foto);

        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var foto = Foto;
            if (string.IsNullOrWhiteSpace(foto))
            {
                throw new NotSupportedException("No hay cámara (VELROTIA_CAMARA no está definida).");
            }
            var carpeta = Path.Combine(FileSystem.AppDataDirectory, "Pictures");
            Directory.CreateDirectory(carpeta);

            var nombre = options?.Name;
            if (string.IsNullOrWhiteSpace(nombre))
            {
                nombre = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            }
            nombre = Path.GetFileName(nombre);
            if (!Path.HasExtension(nombre))
            {
                nombre += ".jpg";
            }

            // A name already taken gets _1, _2, ... so an earlier photo is never overwritten.
            var destino = Path.Combine(carpeta, nombre);
            for (var i = 1; File.Exists(destino); i++)
            {
                destino = Path.Combine(carpeta, Path.GetFileNameWithoutExtension(nombre) + "_" + i + Path.GetExtension(nombre));
            }
            File.Copy(foto, destino);
            return Task.FromResult(new MediaFile(destino));
        }
    }
}
