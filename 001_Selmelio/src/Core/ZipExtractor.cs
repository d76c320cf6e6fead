using System.IO.Compression;

namespace Selmelio.Core
{
    /// <summary>
    /// Unpacks a zip archive held in memory into a folder of the context, replacing files already
    /// there. An entry that would land outside the folder is skipped.
    /// </summary>
    public class ZipExtractor
    {
        public ZipExtractor(iContext context, byte[] data)
        {
            CONTEXT = context;
            Data = data;
        }

        public iContext CONTEXT { get; }
        public byte[] Data { get; }

        /// <summary>
        /// Extracts into the folder, a public path ("/") or a local one, and returns the number of
        /// files written; an empty archive writes nothing.
        /// </summary>
        public int ExtractTo(string folder)
        {
            if (Data == null || Data.Length == 0)
            {
                return 0;
            }
            var root = Path.GetFullPath(CONTEXT.FileSystem.castLocalFile(folder));
            var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar;
            var count = 0;
            using (var stream = new MemoryStream(Data))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    var destination = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (!destination.StartsWith(rootWithSeparator, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    // Entries that end with a slash are folders.
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.ExtractToFile(destination, true);
                    count++;
                }
            }
            return count;
        } // ExtractTo
    } // ZipExtractor
} // Selmelio.Core
