/*
 * Deploys the site by copying staged files straight into a target folder. Deploy checks free space
 * and stages everything through DeployerStager. It then moves the target's existing bin aside,
 * empties the target's js folder, copies the staged files in, removes .pdb files and empty
 * directories, and finally runs the deployed cron job executable with -action check-web-config.
 * Progress goes through the base logger at 60, 70, 85 and 100 percent.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace Selmelio.CommandLine
{
    internal class ToFolderDeployer : Deployer
    {
        /// <summary>
        /// Lowest FileSystem.FreeSpace() value at which Deploy will still start.
        /// </summary>
        private const long FreeSpaceMinimum = 20000000;
        private DirectoryInfo TargetDirectory { get; }
        internal ToFolderDeployer(Website website, Action<double, string> logger, DirectoryInfo targetDir) : base(website, logger)
        {
            TargetDirectory = targetDir;
            BinariesDirectory = new DirectoryInfo(Path.Combine(TargetDirectory.FullName, "bin"));
            // The backup name is bin_ plus a dashed timestamp and the current millisecond, so each
            // run gets its own folder beside bin.
            TempBinariesDirectoryPath = Path.Combine(TargetDirectory.FullName, "bin_" + DateTime.Now.Dashed() + "-" + DateTime.Now.Millisecond.ToString());
        }
        private DirectoryInfo BinariesDirectory { get; }
        private string TempBinariesDirectoryPath { get; }
        public override bool Deploy(out string errorMessage)
        {
            if (WEBSITE.CONTEXT.FileSystem.FreeSpace() < FreeSpaceMinimum)
            {
                errorMessage = "Not enough free space on server.";
                return false;
            }
            DeployerStager stager = new DeployerStager(this);
            if (!stager.Stage(out errorMessage))
            {
                return false;
            }
            Log(60, "Upgrading Site...");
            // The old bin is cleared before the copy so that the staged binaries land in a bin
            // free of the previous files.
            ClearBinFolder();
            Log(70, "Deploying to Target Server...");
            DeleteJavascriptFolder();
            stager.ZipMaker.CopyTo(TargetDirectory);
            TargetDirectory.Refresh();
            // Removes every .pdb file anywhere in the target, including ones just copied. Files
            // that cannot be deleted stay in place.
            DeletePdbFiles(TargetDirectory);
            DeleteEmptyDirs();
            Log(85, "Checking Configuration...");
            CheckWebConfig();

            Log(100, "All done.");
            return true;
        }
        /// <summary>
        /// Moves the whole bin folder to the timestamped path. Any exception becomes an error
        /// message that names the exception type.
        /// </summary>
        private bool RenameBinFolder(out string errorMessage)
        {
            try
            {
                BinariesDirectory.MoveTo(TempBinariesDirectoryPath);
                Log(0, "Renamed Binaries dir successfully");
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "could not rename bin dir because [" + ex.GetType().FullName + "] " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Used when renaming fails. It copies bin into the timestamped folder, logs each failed
        /// copy and the success count, deletes each file directly inside bin while ignoring any
        /// that cannot be deleted, waits seven seconds, and then returns true.
        /// </summary>
        private bool BackupBinFolder(out string errorMessage)
        {
            int success = Selmelio.Core.IO.CopyTo(BinariesDirectory, new DirectoryInfo(TempBinariesDirectoryPath), out FileCopyFail[] fails);
            int total = success + fails.Length;
            Log(0, "Failed to backup binaries:");
            foreach (FileCopyFail fail in fails)
            {
                Log(0, fail.ToString());
            }
            Log(0, $"{success} of {total} binaries were backed up successfully");

            foreach (var file in BinariesDirectory.EnumerateFiles())
            {
                try
                {
                    file.Delete();
                }
                catch
                {

                }
            }
            Thread.Sleep(7000);
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// A missing bin means nothing to clear. Otherwise a rename is tried first, and the
        /// copy-and-delete backup runs only when the rename fails.
        /// </summary>
        private bool ClearBinFolder()
        {
            if (BinariesDirectory.Exists is false)
            {
                return true;
            }
            if (RenameBinFolder(out string s))
            {
                return true;
            }
            Log(0, "Could not rename bin because " + s);

            if (BackupBinFolder(out s))
            {
                return true;
            }
            return false;
        }
        private void DeletePdbFiles(DirectoryInfo dir)
        {
            // The list is collected before any deletion, so the enumeration does not change while
            // files are removed.
            FileInfo[] PDB_Files = dir.EnumerateFiles().Where(f => f.Extension == ".pdb").ToArray();
            foreach (var file in PDB_Files)
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
            DirectoryInfo[] subdirs = dir.EnumerateDirectories().ToArray();
            foreach (var subdir in subdirs)
            {
                DeletePdbFiles(subdir);
            }
        }
        private void DeleteJavascriptFolder()
        {
            DirectoryInfo jsDir = new DirectoryInfo(Path.Combine(TargetDirectory.FullName, "js"));

            if (!jsDir.Exists)
            {
                return;
            }
            FileInfo[] files = jsDir.EnumerateFiles().ToArray();
            foreach (var file in files)
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Starts at the target's subfolders, so the target itself is never deleted.
        /// </summary>
        private void DeleteEmptyDirs()
        {
            var subdirs = TargetDirectory.EnumerateDirectories();
            foreach (var subdir in subdirs)
            {
                CleanDir(subdir);
            }
        }
        /// <summary>
        /// Children are cleaned first, so a folder that becomes empty once its empty children are
        /// gone is removed too. Example: target\a\b with no files deletes b, then a. Delete
        /// failures are ignored.
        /// </summary>
        private void CleanDir(DirectoryInfo dir)
        {
            var subdirs = dir.EnumerateDirectories();
            foreach (var subdir in subdirs)
            {
                CleanDir(subdir);
            }
            if (dir.EnumerateFiles().Any() is false && dir.EnumerateDirectories().Any() is false)
            {
                try
                {
                    dir.Delete();
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Runs the deployed bin\cronjob\selmelio.cronjob.exe with -action check-web-config, which
        /// reaches CronJobExe.CheckWebConfig. If that executable was not deployed, the check is
        /// skipped without a message.
        /// </summary>
        private void CheckWebConfig()
        {
            FileInfo exe = new FileInfo(Path.Combine(TargetDirectory.FullName, "bin", "cronjob", "selmelio.cronjob.exe"));
            if (!exe.Exists)
            {
                return;
            }
            Shell shell = new Shell(exe.FullName, "-action check-web-config");
            shell.Execute();
        }
    }
}
