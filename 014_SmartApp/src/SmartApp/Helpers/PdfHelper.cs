using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SmartApp.Core.Helpers
{
    public static class PdfHelper
    {
        /// <summary>
        /// A single HttpClient is shared by all downloads rather than one being created per call.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Downloads the PDF document at the url into the cache, as the file named, and opens it in the phone's reader.
        /// </summary>
        /// <exception cref="ValidationException">The document could not be downloaded, or is not a PDF document.</exception>
        public static async Task LaunchPdfReaderAsync(string url, string fileName)
        {
            byte[] document;
            try
            {
                // Any download failure, including an invalid url, becomes a ValidationException
                // with the original exception inside.
                document = await httpClient.GetByteArrayAsync(url);
            }
            catch (Exception exception)
            {
                throw new ValidationException($"The document at {url} could not be downloaded.", exception);
            }
            // The check is on the content: a PDF starts with the bytes "%PDF". An error page
            // delivered with a success status is therefore still rejected.
            if (document.Length < 4 || Encoding.ASCII.GetString(document, 0, 4) != "%PDF")
            {
                throw new ValidationException($"The document at {url} is not a PDF document.");
            }

            // The file goes in the temp directory, so a second document with the same file name
            // overwrites the first.
            var path = Path.Combine(Path.GetTempPath(), fileName);
            File.WriteAllBytes(path, document);
            await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) });
        }
    }
}
