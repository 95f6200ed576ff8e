using System.IO;
using VelroTia.Services;
using Xamarin.Essentials;

namespace VelroTia.Terminal
{
    /// <summary>
    /// The head's file helper, as a phone head has one: files live in the app data folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(FileSystem.AppDataDirectory, filename);
        }
    }
}
