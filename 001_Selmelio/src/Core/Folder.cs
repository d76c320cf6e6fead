/*
 * Wraps one directory and gives cached views of it: its public path, its parent, its direct files,
 * its subfolders and a recursive file map, which can be narrowed by extension and by a "syncable"
 * rule. All constructors lead to the main one, which sets up one thread-safe Lazy per view, so
 * each view is computed on first read and then kept for the life of the object. Subfolders built
 * through Folders, GetFolder and CreateFolder receive this folder's own options object. Settings
 * changed through one of them therefore reach the others, but they do not change views that have
 * already been computed.
 */
using Selmelio.Core;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Core
{
    public class Folder
    {
        public iContext CONTEXT { get; }
        public DirectoryInfo DirectoryInfo { get; }

        FolderOptions Options { get; }

        public string Name { get { return DirectoryInfo.Name; } }
        /// <summary>
        /// FullName goes through StripTrailing twice, first for a backslash and then for a forward
        /// slash. The Slash() joins in FileExists, FolderExists, GetFolder and CreateFolder depend
        /// on this path having no trailing separator.
        /// </summary>
        public string PrivatePath { get { return DirectoryInfo.FullName.StripTrailing(@"\").StripTrailing("/"); } }

        public Folder(iContext context, DirectoryInfo directoryInfo, FolderOptions options)
        {
            this.CONTEXT = context; 
            this.DirectoryInfo = directoryInfo;
            this.Options = options;

            // With isThreadSafe set to true, each getter runs at most once even when several
            // threads read at the same time. A value that has been read is never refreshed, even
            // if the directory changes on disk.
            this._PublicPath = new Lazy<string>(PublicPathGetter, true);
            this._Parent = new Lazy<Folder>(ParentGetter, true);
            this._Files = new Lazy<Dictionary<string, FileInfo>>(FilesGetter, true);
            this._RecursiveFiles = new Lazy<Dictionary<string, FileInfo>>(RecursiveFilesGetter, true);
            this._Folders = new Lazy<List<Folder>>(FoldersGetter, true);
        }

        public Folder(iContext context, DirectoryInfo directoryInfo) : this(context, directoryInfo, new FolderOptions())
        {
        }

        /// <summary>
        /// The parent supplies only its context. The path is resolved through castLocalFile and is
        /// not joined to the parent's own path.
        /// </summary>
        public Folder(Folder parent, string path, FolderOptions options) : this(parent.CONTEXT, new DirectoryInfo(parent.CONTEXT.FileSystem.castLocalFile(path)), options) { }

        public Folder(iContext context, string path, FolderOptions options) : this(context, new DirectoryInfo(context.FileSystem.castLocalFile(path)), options) { }
        public Folder(iContext context, string path) : this(context, new DirectoryInfo(context.FileSystem.castLocalFile(path))) { }

        /// <summary>
        /// This setter writes into the options object that subfolders share. Set it before the
        /// first read of RecursiveFiles, because that result is cached afterwards.
        /// </summary>
        public bool SyncableOnly
        {
            get
            {
                return this.Options.IsSyncableOnly;
            }

            set
            {
                this.Options.IsSyncableOnly = value;
            }
        }

        public DateTime MinimumDate
        {
            get
            {
                return this.Options.MinimumDate;
            }

            set
            {
                this.Options.MinimumDate = value;
            }
        }


        public void AddInvalidFolder(string publicPath)
        {
            // Entries are stored lowercase and without duplicates. IsSyncable compares them with
            // the lowercased PublicPath.
            if (!this.Options.InvalidFolders.Contains(publicPath.ToLower()))
            {
                this.Options.InvalidFolders.Add(publicPath.ToLower());
            }
        }

        public void AddValidFileType(string extension)
        {
            // IsValidFileType drops the leading dot from a file's extension. An entry must
            // therefore be given without a dot. For example, "JPG" is stored as "jpg" and matches
            // "photo.JPG", but ".jpg" never matches anything.
            if (!this.Options.ValidFileTypes.Contains(extension.ToLower()))
            {
                this.Options.ValidFileTypes.Add(extension.ToLower());
            }
        }
        public void AddValidFileTypes(string extensions)
        {
            // The input is split on commas only and the pieces are not trimmed. In "jpg, png" the
            // second entry is stored as " png", with its leading space.
            string[] types = extensions.Split(',');

            foreach (string type in types)
            {
                this.AddValidFileType(type);
            }
        }
        public void AddValidFileTypes(string[] extensions)
        {
            foreach (string type in extensions)
            {
                this.AddValidFileType(type);
            }
        }

        private bool IsValidFileType(FileInfo file)
        {
            // An empty list of types means every file is accepted.
            if (this.Options.ValidFileTypes.Count == 0)
            {
                return true;
            }

            return this.Options.ValidFileTypes.Contains(file.Extension.ToLower().StripStarting("."));
        }

        // -------------------- PATHS --------------------
        private Lazy<string> _PublicPath { get; }
        public string PublicPath { get { return this._PublicPath.Value;  } }
        private string PublicPathGetter()
        {
            return CONTEXT.FileSystem.EnsurePublicPath(PrivatePath);
        }
        // -------------------- PATHS --------------------



        // -------------------- DATE --------------------
        public DateTime LastModified { get { return DirectoryInfo.LastWriteTime; } }
        // -------------------- DATE --------------------


        // -------------------- PARENT --------------------
        private Lazy<Folder> _Parent { get; }
        public Folder Parent { get { return this._Parent.Value;  } }
        private Folder ParentGetter() 
        {
            return new Folder(CONTEXT, DirectoryInfo.Parent);
        }
        // -------------------- PARENT --------------------


        // -------------------- FILES --------------------
        private Lazy<Dictionary<string, FileInfo>> _Files { get; }
        public Dictionary<string, FileInfo> Files { get { return this._Files.Value;  } }
        /// <summary>
        /// The dictionary is keyed by the short file name and holds only files that pass the type
        /// filter. A missing directory, or any exception thrown while listing, gives an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, FileInfo> FilesGetter()
        {
            Dictionary<string, FileInfo> files = new Dictionary<string, FileInfo>();

            if (this.Exists == false)
            {
                return files;
            }

            try
            {
                FileInfo[] items = this.DirectoryInfo.GetFiles();

                return items.Where(f => this.IsValidFileType(f)).ToDictionary(f => f.Name);
            }
            catch
            {
            }

            return files;
        }

        private Lazy<Dictionary<string, FileInfo>> _RecursiveFiles { get; }
        public Dictionary<string, FileInfo> RecursiveFiles { get { return this._RecursiveFiles.Value; } }
        /// <summary>
        /// Keys here are full paths, so files with the same name in different subfolders do not
        /// overwrite each other. When SyncableOnly is set, each direct file must pass
        /// IsFileSyncable and each subfolder must pass IsSyncable before its own recursive map is
        /// merged in through Extend. Subfolders apply the same options, so the rule holds at every
        /// depth.
        /// </summary>
        public Dictionary<string, FileInfo> RecursiveFilesGetter()
        {
            Dictionary<string, FileInfo> files = new Dictionary<string, FileInfo>();

            if (this.Exists == false)
            {
                return files;
            }

            foreach (string path in this.Files.Keys)
            {
                FileInfo file = this.Files[path];

                if (this.IsValidFileType(file))
                {
                    if (this.SyncableOnly && this.IsFileSyncable(file) || (this.SyncableOnly == false))
                    {
                        files[file.FullName] = file;
                    }
                }
            }

            foreach (Folder folder in this.Folders)
            {
                if (!this.SyncableOnly || (this.SyncableOnly && folder.IsSyncable()))
                {
                    files.Extend(folder.RecursiveFiles);
                }
            }

            return files;
        }
        private bool IsFileSyncable(FileInfo file)
        {
            // All three conditions must hold. The last write must be strictly later than
            // MinimumDate, the context must accept the extension (which still has its dot), and
            // the name must not contain "sync-package-". A file written exactly at MinimumDate is
            // excluded.
            if (file.LastWriteTime > this.MinimumDate && CONTEXT.FileSystem.IsSyncableFileType(file.Extension) && !file.Name.Contains("sync-package-"))
            {
                return true;
            }
            
            return false;
        }

        // -------------------- FILES --------------------



        // -------------------- FOLDERS --------------------
        private Lazy<List<Folder>> _Folders { get; }
        public List<Folder> Folders { get { return this._Folders.Value; } }
        private List<Folder> FoldersGetter()
        {
            return this.FoldersGetter(0);
        }

        /// <summary>
        /// Only UnauthorizedAccessException is retried. Calls with tryNumber 0 through 11 give 12
        /// attempts in all, with a 100 ms sleep between each one, about 1.1 s altogether. The call
        /// with tryNumber 11 gives up and returns an empty list. Any other exception returns an
        /// empty list straight away.
        /// </summary>
        private List<Folder> FoldersGetter(int tryNumber)
        {
            if (this.Exists == false)
            {
                return new List<Folder>();
            }

            try
            {
                DirectoryInfo[] directories = this.DirectoryInfo.GetDirectories();
                // Each child folder is given this folder's options object, so filters and syncable
                // settings carry down the tree.
                return directories.Select(d => new Folder(CONTEXT, d, this.Options)).ToList();
            } 
            catch (UnauthorizedAccessException ex)
            {
                if (tryNumber > 10)
                {
                    Console.WriteLine("Error getting folders. ex=" + ex.ToString());
                    return new List<Folder>();
                }

                System.Threading.Thread.Sleep(100);

                return this.FoldersGetter(tryNumber + 1);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting folders. ex=" + ex.ToString());
                return new List<Folder>();
            }
        }

        // -------------------- FOLDERS --------------------



        // -------------------- EXISTS --------------------
        public bool Exists { get { return this.DirectoryInfo.Exists; } }
        public bool FileExists(string filename)
        {
            // The name is joined to PrivatePath with the context's separator. A name that contains
            // separators reaches into deeper folders.
            return File.Exists(this.PrivatePath + CONTEXT.FileSystem.Slash() + filename);
        }
        public bool FolderExists(string foldername)
        {
            return Directory.Exists(this.PrivatePath + CONTEXT.FileSystem.Slash() + foldername);
        }
        // -------------------- EXISTS --------------------



        // -------------------- FOLDERS --------------------
        public Folder GetFolder(string foldername)
        {
            if (FolderExists(foldername))
            {
                // Returns null when the folder is absent. Otherwise the new Folder shares this
                // folder's options.
                return new Folder(CONTEXT, new DirectoryInfo(this.PrivatePath + CONTEXT.FileSystem.Slash() + foldername), this.Options);
            }

            return null;
        }

        // -------------------- FOLDERS --------------------



        // -------------------- SYNCABLE --------------------
        public bool IsSyncable()
        {

            // A marker file with this exact name in the folder excludes it. So does its lowercased
            // public path appearing in the invalid list. The context's list of non-syncable
            // folders is compared with PublicPath exactly as it is, with case kept.
            if (this.FileExists("_syncignore."))
            {
                return false;
            }

            if (this.Options.InvalidFolders.Contains(this.PublicPath.ToLower()))
            {
                return false;
            }

            if (CONTEXT.FileSystem.NonSyncableFolders().Contains(this.PublicPath))
            {
                return false;
            }

            return true;
        }
        // -------------------- SYNCABLE --------------------



        // -------------------- OPERATORS --------------------
        public void CopyTo(Folder folder)
        {
            // Copy, move and delete all pass private paths to the context and leave this object's
            // cached views as they are.
            CONTEXT.FileSystem.copyFolder(this.PrivatePath, folder.PrivatePath);
        }
        public void MoveTo(Folder folder)
        {
            CONTEXT.FileSystem.moveFolder(this.PrivatePath, folder.PrivatePath);
        }
        public void Delete()
        {
            CONTEXT.FileSystem.deleteFolder(this.PrivatePath);
        }
        public Folder CreateFolder(string foldername)
        {
            string folderpath = this.PrivatePath + CONTEXT.FileSystem.Slash() + foldername;

            // The folder is created only when it is absent. A Folder is returned in either case,
            // and it goes through castLocalFile like any other string path.
            if (!this.FolderExists(foldername))
            {
                CONTEXT.FileSystem.createFolder(folderpath);
            }

            return new Folder(this, folderpath, this.Options);
        }
        // -------------------- OPERATORS --------------------






        // -------------------- CONTENT --------------------
        public string ReadFile(string filename)
        {
            // Unlike the other members, which join PrivatePath with Slash(), this builds the path
            // from PublicPath and a literal forward slash.
            return CONTEXT.FileSystem.readfile(this.PublicPath + "/" + filename);
        }
        public DICT ReadJson(string filename)
        {
            // The file's whole text is handed to the DICT constructor.
            return new DICT(this.ReadFile(filename));
        }
        // -------------------- CONTENT --------------------
    }
}
