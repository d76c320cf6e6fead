/*
 * Extension helpers that give ASP.NET Core requests and responses a synchronous API: writing text
 * or bytes, setting headers, completing a response, and reading the user agent, cookies and
 * uploaded form files. Writes block on the async body stream, so callers stay synchronous.
 * Uploaded files are wrapped in PostedFile, which exposes size, name and saving to disk.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Primitives;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.Http.Features;

namespace Selmelio.Sitepages.CMS
{
    public static class HttpExtensions
    {
        /// <summary>
        /// Has no body, so it neither ends the response nor stops later writes.
        /// </summary>
        public static void End(this HttpResponse response)
        {
            // originally used in ASP.NET to end responses, no longer needed in DNC
        }

        /// <summary>
        /// Does nothing for a null response or null text. Blocks the calling thread until the write
        /// completes.
        /// </summary>
        public static void Write(this HttpResponse response, string text)
        {
            if (response == null)
            {
                return;
            }
            if (text == null)
            {
                return;
            }
            // Text is always encoded as UTF-8; this method sets no Content-Type, so any charset
            // header must come from the caller.
            var body = Encoding.UTF8.GetBytes(text);
            response.Body.WriteAsync(body, 0, body.Length).Wait();
        }

        public static void AddHeader(this HttpResponse response, string key, string value)
        {
            // Indexer assignment replaces any existing value for the key rather than adding a
            // second one.
            response.Headers[key] = value;
        }

        public static void BinaryWrite(this HttpResponse response, byte[] bytes)
        {
            // Blocks the calling thread until the bytes are written.
            response.Body.WriteAsync(bytes, CancellationToken.None).AsTask().Wait();
        }

        public static void Flush(this HttpResponse response)
        {
            // originally used in ASP.NET to flush responses, no longer needed in DNC
        }

        public static void Close(this HttpResponse response)
        {
            // Flushes any remaining headers and body and blocks until the response is marked
            // complete.
            response.CompleteAsync().Wait();
        }

        public static string GetUserAgent(this HttpRequest req)
        {
            // Returns an empty string when the header is absent, since an empty StringValues
            // converts to empty.
            return req.Headers.UserAgent.ToString();
        }

        public static iPostedFile[] GetUploadedFiles(this HttpContext httpContext)
        {
            ConsoleLogger.Important(httpContext, "[HttpExtensions.GetUploadedFiles]");
            // Reading Form can throw, e.g. for a request without a form content type; any such
            // exception is logged and yields an empty array instead of propagating.
            try
            {
                if (httpContext.Request.Form == null || httpContext.Request.Form.Files == null)
                {
                    ConsoleLogger.Important(httpContext, "[HttpExtensions.GetUploadedFiles] - no files");
                    return new iPostedFile[0];
                }

                System.Console.WriteLine("[HttpExtensions.GetUploadedFiles] - new List<PostedFile>()");
                var files = new List<PostedFile>();

                ConsoleLogger.Important(httpContext, "[HttpExtensions.GetUploadedFiles] - iterating uploaded files");
                foreach (var file in httpContext.Request.Form.Files)
                {
                    // Each IFormFile is wrapped by reference, so saving later reads from the
                    // request's form.
                    files.Add(new PostedFile(file));
                }
                ConsoleLogger.Important(httpContext, $"[HttpExtensions.GetUploadedFiles] - found {files.Count} files uploaded");

                return files.ToArray();
            }
            catch (Exception ex)
            {
                ConsoleLogger.Important(httpContext, $"[HttpExtensions.GetUploadedFiles] {ex}");
                return new iPostedFile[0];
            }
        }

        /// <summary>
        /// True only when the cookie exists; a missing key gives null and false, and any exception
        /// is turned into the same result.
        /// </summary>
        public static bool GetCookie(this HttpContext httpContext, string key, out string value)
        {
            try
            {
                value = httpContext.Request.Cookies[key];
                return value != null;
            }
            catch
            {
                value = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Adapter over IFormFile exposing length, name and save-to-path through iPostedFile.
    /// </summary>
    public class PostedFile : iPostedFile
    {
        internal PostedFile(IFormFile httpPostedFile)
        {
            HttpPostedFile = httpPostedFile;
        }

        IFormFile HttpPostedFile { get; }
        public long ContentLength
        {
            get
            {
                return HttpPostedFile.Length;
            }
        }
        public string FileName
        {
            get
            {
                return HttpPostedFile.FileName;
            }
        }
        /// <summary>
        /// FileMode.Create overwrites an existing file; the stream is disposed before true is
        /// returned, and I/O or permission errors come back as false with the exception message.
        /// </summary>
        public bool SaveAs(string path, out string errorMessage)
        {
            try
            {
                using (var fileStream = new FileStream(path, FileMode.Create))
                {
                    HttpPostedFile.CopyTo(fileStream);
                }
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
    }
}
