/*
 * Streams an HTTP GET of Url into File in 81920-byte chunks, blocking on each async call. It
 * reports a percentage when the server gives a length, and 100 on success. A failure status
 * returns false with the status text. Any exception deletes the partial file and returns the
 * exception's message.
 */
using System;
using System.IO;
using System.Net.Http;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Downloads a file from a url into a local file, telling its progress (0 to 100) as it goes.
    /// </summary>
    public class FileDownloader
    {
        /// <summary>
        /// One client is shared by every download, and its ten-minute timeout applies to each
        /// request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient() { Timeout = TimeSpan.FromMinutes(10) };

        public FileDownloader(string url, FileInfo file, Action<double> progress)
        {
            Url = url;
            File = file;
            Progress = progress;
        }

        public string Url { get; }
        public FileInfo File { get; }
        private Action<double> Progress { get; }

        /// <summary>
        /// A failed download leaves no partial file behind.
        /// </summary>
        public bool Download(out string errorMessage)
        {
            try
            {
                File.Directory?.Create();

                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // rather than held in memory.
                using (var response = Client.GetAsync(Url, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // For example, "the server answered 404 Not Found". No file has been
                        // created yet at this point.
                        errorMessage = $"the server answered {(int)response.StatusCode} {response.ReasonPhrase}";
                        return false;
                    }

                    var total = response.Content.Headers.ContentLength;

                    using (var source = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                    using (var target = File.Create())
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            received += read;
                            // Progress is only reported when the length is known and above zero.
                            // For example, 40960 of 163840 bytes gives 25.
                            if (total > 0)
                                Progress?.Invoke(received * 100.0 / total.Value);
                        }
                    }
                }

                // The final 100 is sent even when no length was known.
                Progress?.Invoke(100);
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    // Refresh updates the cached Exists value. Errors while deleting are swallowed
                    // so the original message is kept.
                    File.Refresh();
                    if (File.Exists)
                        File.Delete();
                }
                catch
                {
                }

                errorMessage = ex.Message;
                return false;
            }
        }
    }
}
