/*
 * Coordinates rewriting the site's style override CSS through a shared registry of file writers,
 * each with a needs-writing check, a writer and an invalidator. Invalidate runs every invalidator;
 * the default one backs up and deletes style-overrides.css, which makes its check report that
 * writing is needed. WriteIfNecessary then runs all writers under a lock when auto generation is
 * on. The default writer compiles through CssStyleOverrideWriter and, on failure, restores a
 * backup and throws; Write catches that and reports the message.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    public class StyleOverrides
    {
        /// <summary>
        /// Three callbacks per output file, each taking the website, so one registry serves every
        /// site.
        /// </summary>
        public class FileWriter
        {
            public FileWriter(Func<iWebsite, bool> needsWritingChecker, Action<iWebsite> writer, Action<iWebsite> invalidator)
            {
                NeedsWriting = needsWritingChecker;
                Write = writer;
                Invalidate = invalidator;
            }

            public Func<iWebsite, bool> NeedsWriting { get; }
            public Action<iWebsite> Write { get; }
            public Action<iWebsite> Invalidate { get; }
        }

        private const string BackupFolder = "/files/backups/style-overrides";

        /// <summary>
        /// Static, so registrations through Subscribe apply to every StyleOverrides instance; a
        /// ConcurrentBag keeps no insertion order, so writers run in no fixed order.
        /// </summary>
        private static ConcurrentBag<FileWriter> FileWriters { get; } = new ConcurrentBag<FileWriter>()
        {
            new FileWriter(needsWritingChecker: website => !website.FILESYSTEM.fileExists("/files/css/style-overrides.css"),
                           writer: website =>  website.PagesAPI().StyleOverrides.WriteDefault(),
                           invalidator: website => website.PagesAPI().StyleOverrides.InvalidateDefault())
        };

        /// <summary>
        /// Read outside the lock, so a call made during a write returns at once instead of waiting.
        /// </summary>
        private bool IsWriting;

        private static string TodaysBackupPath()
        {
            // One backup file per calendar day, named with DashedDate.
            return BackupFolder + "/" + DateTime.Now.DashedDate() + ".css";
        }

        public static void Subscribe(Func<iWebsite, bool> needsWritingChecker, Action<iWebsite> writer, Action<iWebsite> invalidator)
        {
            FileWriters.Add(new FileWriter(needsWritingChecker, writer, invalidator));
        }

        private API API { get; }

        /// <summary>
        /// Starts at Never so the first Invalidate is not held back by the five-second window.
        /// </summary>
        private DateTime LastWriteTime = DateTimeExtensions.Never;

        public StyleOverrides(API api)
        {
            API = api;
            _Logger = this.GetLazy(() => API.WEBSITE.SERVICE.GetLogger(this));
        }

        private object WriteLocker = new object();

        private bool Write(out string errorMessage)
        {
            if (IsWriting)
            {
                errorMessage = "CSS already writing - write called voided...";
                Logger.Important(errorMessage);
                return false;
            }

            lock (WriteLocker)
            {
                IsWriting = true;
                Logger.Important("Writing CSS...");
                string failure = null;
                // Every writer runs; failure keeps the message of the last one that threw, and the
                // method returns true only when none threw.
                foreach (var writer in FileWriters)
                {
                    try
                    {
                        // One writer failing is logged and recorded but does not stop the others;
                        // Write then answers the failure.
                        writer.Write(API.WEBSITE);
                    }
                    catch (Exception ex)
                    {
                        Logger.Important("Error writing CSS: " + ex.ToString());
                        API.WEBSITE.Exceptions.Add(ex, null);
                        failure = ex.Message;
                    }
                }
                Logger.Important("Writing CSS Complete...");
                // Recorded even after failures, which starts the five-second window that
                // Invalidate checks.
                LastWriteTime = DateTime.Now;
                IsWriting = false;
                errorMessage = failure;
                return failure == null;
            }
        }

        private void WriteDefault()
        {
            // Uses the default profile; on failure the backup is copied back so a CSS file
            // remains, and the exception then reaches the catch in Write.
            if (!CssStyleOverrideWriter.Write(API, "/files/css/style-overrides.css"))
            {
                Logger.Important("Writing failed.");
                Restore();
                throw new InvalidOperationException("the sass did not compile; the error is in " + CssStyleOverrideWriter.ErrorsPath);
            }
        }

        public bool WriteIfNecessary()
        {
            return WriteIfNecessary(out _);
        }

        public bool WriteIfNecessary(out string errorMessage)
        {
            if (!API.Settings.AutoGenerateCss)
            {
                errorMessage = "AutoGenerateCss is not enabled";
                return false;
            }

            // With only the default writer registered, this passes only when style-overrides.css
            // is missing.
            if (!IsInvalidated())
            {
                errorMessage = "CSS has not been invalidated.";
                Logger.Important(errorMessage);
                return false;
            }

            return Write(out errorMessage);
        }

        private bool WasWrittenSoonAgo()
        {
            // For example, a write at 12:00:00 makes Invalidate refuse until 12:00:05.
            return (DateTime.Now - LastWriteTime).TotalSeconds < 5;
        }

        public void Invalidate()
        {
            Invalidate(out _);
        }

        public bool Invalidate(out string errorMessage)
        {
            if (WasWrittenSoonAgo())
            {
                errorMessage = "The CSS was written too recently. Please wait up to 5 seconds.";
                return false;
            }
            
            foreach (var writer in FileWriters)
            {
                writer.Invalidate(API.WEBSITE);
            }

            errorMessage = null;
            return true;
        }

        private void InvalidateDefault()
        {
            // Backing up before deleting gives Restore a copy if the next compile fails.
            BackUp();
            API.WEBSITE.FILESYSTEM.deleteFile("/files/css/style-overrides.css");
            API.Pages.Invalidate();
        }

        private bool IsInvalidated()
        {
            if (!API.Settings.AutoGenerateCss)
            {
                return false;
            }
            
            return FileWriters.Any(f => f.NeedsWriting(API.WEBSITE));
        }

        private void BackUp()
        {
            if (!API.WEBSITE.FILESYSTEM.fileExists("/files/css/style-overrides.css"))
            {
                return;
            }

            var backupPath = TodaysBackupPath();
            // Only the first backup of each day is kept; later invalidations that day do not
            // overwrite it.
            if (API.WEBSITE.FILESYSTEM.fileExists(backupPath))
            {
                return;
            }
          
            Logger.Important("Backing up...");
            API.WEBSITE.FILESYSTEM.copyFile("/files/css/style-overrides.css", backupPath);
        }

        private void Restore()
        {
            Logger.Important("Restoring...");

            // Today's backup is preferred; otherwise the newest file by name is used.
            var backupPath = TodaysBackupPath();
            if (API.WEBSITE.FILESYSTEM.fileExists(backupPath))
            {
                Restore(backupPath);
                return;
            }

            //Restore the latest backup available.
            var folder = new Folder(API.WEBSITE.CONTEXT, BackupFolder);
            // Takes the file whose name sorts last, or null when the folder has no files.
            var backup = folder.Files.Values.OrderByDescending(f => f.Name).FirstOrDefault();
            if (backup == null)
            {
                Logger.Important("Restore FAILED because there are no backups available.");
                return;
            }

            Restore(backup.FullName);
        }

        private void Restore(string backupPath)
        {
            API.WEBSITE.FILESYSTEM.copyFile(backupPath, "/files/css/style-overrides.css");
            Logger.Important("Restored from " + backupPath);
        }

        /// <summary>
        /// The logger is created on first use of Logger.
        /// </summary>
        private Lazy<ConsoleLogger> _Logger { get; }
        
        public ConsoleLogger Logger => _Logger.Value;
    }
}
