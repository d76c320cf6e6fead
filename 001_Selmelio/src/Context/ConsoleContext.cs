using Selmelio.Core.Context;

namespace Selmelio.Context
{
    /// <summary>
    /// The context of a program run from the command line: files are those of the site folder
    /// given as its root.
    /// </summary>
    public class ConsoleContext : Default
    {
        public ConsoleContext(string rootFolder) : base(rootFolder)
        {
        }

        /// <summary>
        /// The folder of the program's own binaries; the folder it was started from unless set.
        /// </summary>
        public static string BinariesPath { get; set; } = AppContext.BaseDirectory;
    } // ConsoleContext
} // Selmelio.Context
