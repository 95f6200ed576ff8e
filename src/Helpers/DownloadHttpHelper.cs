/*
 * Downloads bytes over HTTP and extracts zip archives into an "Images" folder under the app data
 * directory. DownloadImageAsync returns the response body only for status 200, and null for any
 * other status or any exception. The bytes can be passed to Unzip or UnzipVerif, which both write
 * each entry through SaveFile. Unzip first deletes the folder, so its output replaces the previous
 * set, while UnzipVerif adds to what is already there. SaveFile skips names that already exist, so
 * UnzipVerif keeps old files instead of overwriting them. Both unzip methods return null on
 * success and on failure, printing any exception to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;

namespace VelroTia.Helpers
{
    public class DownloadHttpHelper
    {
        /// <summary>
        /// Static and computed once when the type is first used, so every instance and method
        /// shares the same target folder.
        /// </summary>
        static string DEFAULTPATH = Path.Combine(FileSystem.AppDataDirectory, "Images");

        /// <summary>
        /// Descarga imagen(es) desde una URL HTTP.
        /// </summary>
        public async Task<byte[]> DownloadImageAsync(string imagesUrl)
        {
            var handler = new HttpClientHandler();
            using var client = new HttpClient(handler);

            // A request that takes longer than three minutes throws, which the catch below turns
            // into a null result.
            client.Timeout = TimeSpan.FromMinutes(3);
            try
            {
                using (var httpResponse = await client.GetAsync(imagesUrl))
                {
                    // Only an exact 200 counts as success; other 2xx codes such as 204 also return
                    // null.
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        byte[] data = await httpResponse.Content.ReadAsByteArrayAsync();
                        return data;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, DNS, timeout and invalid-URL errors are all swallowed here, so callers
                // must treat null as "no data" without knowing the cause.
                return null;
            }
        }

        public async Task<string> Unzip(byte[] zippedBuffer)
        {

            try
            {
                // Recursive delete clears the earlier extraction, so SaveFile's existence check
                // cannot skip a file left over from a previous run; SaveFile recreates the folder.
                if (Directory.Exists(DEFAULTPATH))
                {
                    Directory.Delete(DEFAULTPATH, true);
                }

                using (MemoryStream zippedStream = new MemoryStream(zippedBuffer))
                {
                    using (System.IO.Compression.ZipArchive archive = new ZipArchive(zippedStream))
                    {
                        // ToList copies the entry collection once before the loop that writes the
                        // files.
                        var entries = archive.Entries.ToList();
                        foreach (var entry in entries)
                        {
                            if (entry != null)
                            {
                                using (var unzippedEntryStream = entry.Open())
                                {

                                    using (var ms = new MemoryStream())
                                    {
                                        unzippedEntryStream.CopyTo(ms);
                                        byte[] unzippedArray = ms.ToArray();
                                        // entry.Name drops any folder path inside the archive, so
                                        // every file lands flat in the Images folder; if two
                                        // entries share a name, the first one is kept.
                                        await SaveFile(entry.Name, unzippedArray);

                                    };
                                }
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
        /// <summary>
        /// Same extraction as Unzip but without deleting the folder first, so files already present
        /// with the same name are left unchanged.
        /// </summary>
        public async Task<string> UnzipVerif(byte[] zippedBuffer)
        {

            try
            {
                using (MemoryStream zippedStream = new MemoryStream(zippedBuffer))
                {
                    using (System.IO.Compression.ZipArchive archive = new ZipArchive(zippedStream))
                    {
                        var entries = archive.Entries.ToList();
                        foreach (var entry in entries)
                        {
                            if (entry != null)
                            {
                                using (var unzippedEntryStream = entry.Open())
                                {

                                    using (var ms = new MemoryStream())
                                    {
                                        unzippedEntryStream.CopyTo(ms);
                                        byte[] unzippedArray = ms.ToArray();
                                        await SaveFile(entry.Name, unzippedArray);
              
                                    };
                                }
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
        /// <summary>
        /// Writes only when no file with that name exists, and creates the folder on demand. Errors
        /// are printed, not thrown. It contains no await, so it finishes synchronously.
        /// </summary>
        public async Task SaveFile(string fileName, byte[] data)
        {
            try
            {
                string strFilePath = Path.Combine(DEFAULTPATH, fileName);
                if (!File.Exists(strFilePath))
                {
                   if (Directory.Exists(DEFAULTPATH))
                   {
                      File.WriteAllBytes(strFilePath, data);
                   }
                   else
                   {
                      Directory.CreateDirectory(DEFAULTPATH);
                      File.WriteAllBytes(strFilePath, data);
                   }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
