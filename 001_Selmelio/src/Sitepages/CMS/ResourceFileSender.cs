/*
 * Sends a site resource to the client as a binary response. The constructor resolves a file name
 * from the source path unless one is given, loads the whole resource into memory from the
 * website's resource store, and picks a MIME type from the file extension. Send or SendAsync then
 * writes it in one call, or answers 404 when nothing was loaded.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
    public class ResourceFileSender
    {
        byte[] Data;

        /// <summary>
        /// Builds a sender and sends synchronously in one step.
        /// </summary>
        public static void Send(WebsiteRequest req, string sourcePath)
        {
            var sender = new ResourceFileSender(req, sourcePath);
            sender.Send();
        }

        iWebsite WEBSITE
        {
            get
            {
                return Request.WEBSITE;
            }
        }
        WebsiteRequest Request { get; }
        string SourcePath { get; }

        /// <summary>
        /// Derives the download name from the source path through the file system helper before
        /// delegating.
        /// </summary>
        public ResourceFileSender(WebsiteRequest req, string sourcePath) : this(req, sourcePath, req.WEBSITE.FILESYSTEM.getURLFilename(sourcePath))
        {

        }

        public bool IsCompleted { get; private set; } = true;

        public double PercentageMod { get; set; } = 1;

        public ResourceFileSender(WebsiteRequest req, string sourcePath, string filename)
        {
            Request = req;
            SourcePath = sourcePath;
            Filename = filename;
            Logger = WEBSITE.SERVICE.GetLogger(this);

            // The resource is read at construction, so Data holds the full content before any
            // send; null here drives the 404 branch in Sender.
            Data = req.WEBSITE.RESOURCES.Binary(SourcePath);

            // Needs Filename assigned first, since the MIME type is looked up from its extension.
            ContentType = ContentTypeGetter();
        }

        ConsoleLogger Logger { get; }

        public bool IsSuccessful { get; private set; }

        public string ContentType { get; set; }

        public double Length
        {
            get
            {
                return Data.Length.ToDouble();
            }
        }


        public string Filename { get; set; }
        public double BytesSent { get; private set; }

        public double PercentCompleted
        {
            get
            {
                // Returns 0 before anything is sent or for an empty resource instead of computing
                // a ratio.
                if (BytesSent == 0 || Length == 0)
                {
                    return 0;
                }
                return BytesSent.ToPercentageOf(Length);
            }
        }

        public void Send()
        {
            Sender();
        }
        public async Task SendAsync()
        {
            // Runs the blocking send on a thread-pool thread so the caller can await it.
            await Task.Run(() =>
            {
                Sender();
            });
        }
        /// <summary>
        /// A path with no resource and no file answers 404.
        /// </summary>
        void Sender()
        {
            if (Data == null)
            {
                Request.SetAs404();
                Request.End();
                return;
            }
            Request.BinaryWrite(ContentType, Data, Filename);
        }





        string ContentTypeGetter()
        {
            return MimeTypes.GetOrDefault(WEBSITE.FILESYSTEM.getFileExt(Filename));
        }

        void End()
        {
            Data = null;
            IsCompleted = true;
            Request.End();
        }


    }
}
