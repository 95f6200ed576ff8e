// Stand-in for Plugin.FileUploader's abstractions: the file to send, the server's answer and the uploader.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.FileUploader.Abstractions
{
    public class FilePathItem
    {
        public FilePathItem(string fieldName, string path)
        {
            FieldName = fieldName;
            Path = path;
        }

        public string FieldName { get; }

        public string Path { get; }
    }

    public class FileUploadResponse
    {
        public FileUploadResponse(int statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        // The HTTP status code the server answered.
        public int StatusCode { get; }

        // The body of the server's reply.
        public string Message { get; }
    }

    public interface IFileUploader
    {
        Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> parameters = null, string boundary = null);
    }
}
