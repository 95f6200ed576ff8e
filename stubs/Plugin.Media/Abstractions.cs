// Stand-in for Xam.Plugin.Media's abstractions: the camera, its options and the photo it returns.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Only MaxWidthHeight is defined, unlike the plugin, which also has Small, Medium, Large, Full
    /// and Custom.
    /// </summary>
    public enum PhotoSize
    {
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public int CustomPhotoSize { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; }

        public int? MaxWidthHeight { get; set; }

        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}
