using System.IO;

namespace Selmelio.Core
{
    /// <summary>
    /// File operations that carry on past the files they cannot handle and report them.
    /// </summary>
    public static class IO
    {
        /// <summary>
        /// Copies every file of source, subfolders included, into the same place under target,
        /// overwriting what is there. Returns how many files were copied; the files that could not
        /// be copied are in fails.
        /// </summary>
        public static int CopyTo(DirectoryInfo source, DirectoryInfo target, out FileCopyFail[] fails)
        {
            var failed = new List<FileCopyFail>();
            var copied = 0;
            if (!source.Exists)
            {
                failed.Add(new FileCopyFail(source.FullName, target.FullName, "the folder does not exist"));
                fails = failed.ToArray();
                return 0;
            }
            foreach (var file in source.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                var destination = Path.Combine(target.FullName, Path.GetRelativePath(source.FullName, file.FullName));
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    file.CopyTo(destination, true);
                    copied++;
                }
                catch (Exception e)
                {
                    failed.Add(new FileCopyFail(file.FullName, destination, e.Message));
                }
            }
            fails = failed.ToArray();
            return copied;
        }
    } // IO

    /// <summary>
    /// A file that could not be copied, and why.
    /// </summary>
    public class FileCopyFail
    {
        public FileCopyFail(string source, string target, string errorMessage)
        {
            Source = source;
            Target = target;
            ErrorMessage = errorMessage;
        }

        public string Source { get; }
        public string Target { get; }
        public string ErrorMessage { get; }

        public override string ToString()
        {
            return $"{Source} -> {Target}: {ErrorMessage}";
        }
    } // FileCopyFail
} // Selmelio.Core
