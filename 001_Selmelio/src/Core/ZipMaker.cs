using System.IO.Compression;
using System.Text;

namespace Selmelio.Core
{
    /// <summary>
    /// Collects files, folders and texts under target paths ("/bin/a.dll") and writes them as one
    /// zip archive, to a file or a stream, or copies them into a directory. Source paths are
    /// public paths of the context or local paths; sources that do not exist are left out.
    /// </summary>
    public class ZipMaker
    {
        public ZipMaker(iContext context)
        {
            CONTEXT = context;
        }

        public iContext CONTEXT { get; }

        private class Entry
        {
            public string LocalPath;
            public string Text;
        }

        // Keyed by the target path, so a later entry for the same target replaces an earlier one.
        private Dictionary<string, Entry> Entries { get; } = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        public int Count => Entries.Count;

        private static string ToEntryName(string targetPath)
        {
            return (targetPath ?? string.Empty).Replace('\\', '/').TrimStart('/');
        }

        public void AddFile(string source, string targetPath)
        {
            AddFile(new FileInfo(CONTEXT.FileSystem.castLocalFile(source)), targetPath);
        }

        public void AddFile(FileInfo file, string targetPath)
        {
            if (!file.Exists)
            {
                return;
            }
            Entries[ToEntryName(targetPath)] = new Entry { LocalPath = file.FullName };
        }

        /// <summary>
        /// Adds every file of the folder and its subfolders, keeping their layout under the target.
        /// </summary>
        public void AddFolder(string source, string targetPath)
        {
            var dir = new DirectoryInfo(CONTEXT.FileSystem.castLocalFile(source));
            if (!dir.Exists)
            {
                return;
            }
            var target = ToEntryName(targetPath).TrimEnd('/');
            foreach (var file in dir.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(dir.FullName, file.FullName).Replace('\\', '/');
                AddFile(file, target.IsEmpty() ? relative : target + "/" + relative);
            }
        }

        public void AddTextFile(string text, string targetPath)
        {
            Entries[ToEntryName(targetPath)] = new Entry { Text = text ?? string.Empty };
        }

        private void WriteTo(Stream stream)
        {
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var item in Entries)
                {
                    if (item.Value.LocalPath != null)
                    {
                        archive.CreateEntryFromFile(item.Value.LocalPath, item.Key, CompressionLevel.Optimal);
                    }
                    else
                    {
                        var entry = archive.CreateEntry(item.Key, CompressionLevel.Optimal);
                        using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                        {
                            writer.Write(item.Value.Text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the archive to the path, a public path of the context or a local one, replacing
        /// a file already there.
        /// </summary>
        public void Write(string path)
        {
            var local = CONTEXT.FileSystem.castLocalFile(path);
            var directory = Path.GetDirectoryName(local);
            if (!directory.IsEmpty())
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            using (var file = new FileStream(local, FileMode.Create, FileAccess.Write))
            {
                WriteTo(file);
            }
        }

        /// <summary>
        /// The archive in memory, positioned at its start.
        /// </summary>
        public MemoryStream ToStream()
        {
            var stream = new MemoryStream();
            WriteTo(stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Copies the collected files into the directory under their target paths, without
        /// zipping, replacing files already there.
        /// </summary>
        public void CopyTo(DirectoryInfo directory)
        {
            foreach (var item in Entries)
            {
                var destination = new FileInfo(Path.Combine(directory.FullName, item.Key));
                destination.Directory.Create();
                if (item.Value.LocalPath != null)
                {
                    File.Copy(item.Value.LocalPath, destination.FullName, true);
                }
                else
                {
                    File.WriteAllText(destination.FullName, item.Value.Text, new UTF8Encoding(false));
                }
            }
        }
    } // ZipMaker
} // Selmelio.Core
