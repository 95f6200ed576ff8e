namespace VelroTia.Services
{
    /// <summary>
    /// Implemented and registered by each platform head: gives the full path of a file in the
    /// app's own data folder.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
