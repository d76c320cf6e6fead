using System.Text;

namespace Selmelio.Core
{
    public static class FileInfoExtensions
    {
        /// <summary>
        /// Extensions, lower case and without the dot, of the files a site accepts as uploads and
        /// lists in its file browser: images, documents, media, archives, fonts and styles.
        /// </summary>
        public static string[] AllowedFileExtensions { get; } = new string[]
        {
            "jpg", "jpeg", "png", "gif", "bmp", "webp", "svg", "ico", "tif", "tiff",
            "pdf", "doc", "docx", "xls", "xlsx", "csv", "ppt", "pptx", "rtf", "txt", "odt", "ods",
            "mp3", "wav", "mp4", "m4v", "mov", "avi", "webm", "ogg",
            "zip",
            "ttf", "otf", "woff", "woff2", "eot",
            "css", "scss", "json", "xml"
        };

        public static string[] ImageFileExtensions { get; } = new string[]
        {
            "jpg", "jpeg", "png", "gif", "bmp", "webp", "svg", "ico", "tif", "tiff"
        };

        /// <summary>
        /// The extension in lower case, without the dot: "Photo.JPG" gives "jpg".
        /// </summary>
        public static string Ext(this FileInfo file)
        {
            return file.Extension.TrimStart('.').ToLowerInvariant();
        }

        public static bool IsImage(this FileInfo file)
        {
            return ImageFileExtensions.Contains(file.Ext());
        }

        /// <summary>
        /// The whole text of the file; empty when the file does not exist.
        /// </summary>
        public static StringBuilder Read(this FileInfo file)
        {
            file.Refresh();
            if (!file.Exists)
            {
                return new StringBuilder();
            }
            return new StringBuilder(File.ReadAllText(file.FullName));
        }

        /// <summary>
        /// Replaces the text of the file, creating the file and its folder when missing.
        /// </summary>
        public static void Write(this FileInfo file, string text)
        {
            file.Directory?.Create();
            File.WriteAllText(file.FullName, text ?? string.Empty);
            file.Refresh();
        }
    } // FileInfoExtensions
} // Selmelio.Core
