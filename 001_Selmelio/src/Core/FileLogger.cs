using System.Text;

namespace Selmelio.Core
{
    /// <summary>
    /// Appends time-stamped lines to one log file a day, named after the logger:
    /// "{name}-2024-03-05.log" in its directory (by default "Logs" beside the program).
    /// </summary>
    public class FileLogger
    {
        private readonly object _Locker = new object();

        public FileLogger(string name)
        {
            Name = name;
            Directory = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Logs"));
        }

        public string Name { get; }
        public DirectoryInfo Directory { get; private set; }

        public void SetDirectory(DirectoryInfo directory)
        {
            Directory = directory;
        }

        public string FilePath => Path.Combine(Directory.FullName, Name + "-" + DateTime.Now.DashedDate() + ".log");

        public void Log(string text)
        {
            lock (_Locker)
            {
                Directory.Refresh();
                if (!Directory.Exists)
                {
                    Directory.Create();
                }
                File.AppendAllText(FilePath, DateTime.Now.DashedDateTime() + " " + text + Environment.NewLine, Encoding.UTF8);
            }
        }
    } // FileLogger
} // Selmelio.Core
