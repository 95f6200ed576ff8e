// Stand-in for Plugin.FileUploader: posts the file and the parameters as multipart/form-data
// (the file under its field name and file name, each parameter as a form field) and answers the
// server's status code and reply. A failed connection throws, as HttpClient does.
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader
{
    public static class CrossFileUploader
    {
        public static IFileUploader Current { get; } = new Subidor();
    }

    class Subidor : IFileUploader
    {
        static readonly HttpClient cliente = new HttpClient();

        public async Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> parameters = null, string boundary = null)
        {
            using (var contenido = string.IsNullOrEmpty(boundary) ? new MultipartFormDataContent() : new MultipartFormDataContent(boundary))
            {
                var archivo = new StreamContent(File.OpenRead(fileItem.Path));
                archivo.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                contenido.Add(archivo, fileItem.FieldName, Path.GetFileName(fileItem.Path));
                if (parameters != null)
                {
                    foreach (var parametro in parameters)
                    {
                        contenido.Add(new StringContent(parametro.Value ?? ""), parametro.Key);
                    }
                }
                using (var respuesta = await cliente.PostAsync(url, contenido).ConfigureAwait(false))
                {
                    var cuerpo = await respuesta.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return new FileUploadResponse((int)respuesta.StatusCode, cuerpo);
                }
            }
        }
    }
}
