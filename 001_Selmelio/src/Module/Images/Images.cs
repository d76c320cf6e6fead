using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;

namespace Selmelio.Module.Images
{
    /// <summary>
    /// The image files of the website, by public or local path.
    /// </summary>
    public class Images
    {
        /// <summary>
        /// File extensions taken for images; svg is an image but not a bitmap, so it is never
        /// resized.
        /// </summary>
        public static readonly string[] Extensions = { "jpg", "jpeg", "png", "gif", "bmp", "webp", "svg" };

        /// <summary>
        /// Thumbnails fit in a square of this many pixels.
        /// </summary>
        public const int ThumbnailSize = 200;

        public Images(API api)
        {
            API = api;
        }

        private API API { get; }
        public iWebsite WEBSITE => API.WEBSITE;

        /// <summary>
        /// Whether the path names an image file, by its extension.
        /// </summary>
        public bool IsImage(string url)
        {
            if (url.IsEmpty())
            {
                return false;
            }
            var extension = Path.GetExtension(url.Split('?')[0]).TrimStart('.').ToLowerInvariant();
            return Extensions.Contains(extension);
        }

        /// <summary>
        /// The image at the path; never null. Check IsValid before using it.
        /// </summary>
        public Image Get(string url)
        {
            return new Image(WEBSITE, url);
        }

        /// <summary>
        /// Writes a thumbnail of the image at path, at most ThumbnailSize pixels wide and high, to
        /// stream: in the image's own format where it can be written, else as PNG. A smaller image
        /// is written as it is, and so is a file that is not a bitmap (an svg, say).
        /// </summary>
        public void ThumbnailToStream(Stream stream, string path)
        {
            var image = Get(path);
            if (!image.IsValid || (image.Width <= ThumbnailSize && image.Height <= ThumbnailSize))
            {
                if (File.Exists(image.LocalPath))
                {
                    using var file = File.OpenRead(image.LocalPath);
                    file.CopyTo(stream);
                }
                return;
            }

            var scale = Math.Min((double)ThumbnailSize / image.Width, (double)ThumbnailSize / image.Height);
            using var bitmap = image.Decode();
            using var thumbnail = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)Math.Round(image.Width * scale)), Math.Max(1, (int)Math.Round(image.Height * scale))), Image.Sampling);
            var format = Image.CanEncode(image.Format) ? image.Format : SKEncodedImageFormat.Png;
            thumbnail.Encode(stream, format, Image.Quality);
        }
    } // Images
}
