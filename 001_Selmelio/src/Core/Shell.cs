/*
 * Runs an external program and reports the outcome as a bool with an error message instead of an
 * exception. UseShellExecute, WaitForExit and WorkingDirectory are read when Execute runs, so they
 * must be set first; the parameterless Execute discards both result and message.
 */
using System.Diagnostics;

namespace Selmelio.Core
{
    /// <summary>
    /// Starts a program with arguments. With WaitForExit the call waits for it to end and a
    /// non-zero exit code counts as failure; without it, success means the program started.
    /// </summary>
    public class Shell
    {
        public Shell(string exe, string arguments)
        {
            Exe = exe;
            Arguments = arguments;
        }

        public string Exe { get; }
        public string Arguments { get; }
        public bool UseShellExecute { get; set; }
        public bool WaitForExit { get; set; } = true;
        public string WorkingDirectory { get; set; }

        public void Execute()
        {
            Execute(out string _);
        }

        public bool Execute(out string errorMessage)
        {
            // A null Arguments becomes an empty string, so the start info always gets text.
            var info = new ProcessStartInfo(Exe, Arguments ?? string.Empty)
            {
                UseShellExecute = UseShellExecute,
                CreateNoWindow = true
            };
            // An empty WorkingDirectory is left unset, keeping the start info's default.
            if (!WorkingDirectory.IsEmpty())
            {
                info.WorkingDirectory = WorkingDirectory;
            }
            try
            {
                using (var process = Process.Start(info))
                {
                    // Process.Start returns null when no new process was started, which counts as
                    // failure.
                    if (process == null)
                    {
                        errorMessage = "the process " + Exe + " did not start";
                        return false;
                    }
                    if (WaitForExit)
                    {
                        process.WaitForExit();
                        // Only exit code 0 is success; a program ending with 3 gives "<exe> ended
                        // with exit code 3".
                        if (process.ExitCode != 0)
                        {
                            errorMessage = Exe + " ended with exit code " + process.ExitCode;
                            return false;
                        }
                    }
                    errorMessage = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from starting or waiting, such as a missing executable, becomes
                // the message.
                errorMessage = ex.Message;
                return false;
            }
        } // Execute
    } // Shell
} // Selmelio.Core
