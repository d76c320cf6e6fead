/*
 * Maps between local file paths under a root folder and public slash-separated paths, and virtual
 * directories can redirect parts of either space to other locations. MapPath turns a public path
 * into a local one, and PublicPath goes the other way. Both pick the virtual directory with the
 * longest matching prefix. The file system object is created lazily, through the overridable
 * FileSystemGetter, on first access.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Selmelio.Core.Context
{
    public abstract class Default : iContext
    {
        #region        "Constructors"
        public Default(string rootFolder)
        {
            if (rootFolder.IsEmpty())
            {
                throw new Exception("rootFolder cannot be null or empty.");
            }

            // Stored without a trailing slash so MapPathResult can join it to a path with a single
            // backslash.
            ROOT = rootFolder.EnsureNoTrailingSlash();
            _FileSystem = ActionExtensions.GetLazy<iFileSystem>(FileSystemGetter);
        }
        #endregion       

        #region        "Public Virtual Methods"        

        #region MapPath
        #region MapPath - string path        
        /// <summary>
        /// Paths already starting with / are treated as public and returned unchanged, and paths
        /// matching no rule also come back unchanged.
        /// </summary>
        public virtual string PublicPath(string path)
        {
            if (path == null)
                return string.Empty;

            if (path.StartsWith("/"))
                return path;

            if (path.ToLower().StartsWith(ROOT.ToLower()))
                return path.StripStarting(ROOT).DoReplace("\\", "/");

            var lvd = VirtualDirectories.Values.Where(v => path.StartsWith(v.LocalPath)).OrderByDescending(v => v.LocalPath.Length).FirstOrDefault();
            if (lvd != null)
                return lvd.PublicPath + path.StripStarting(lvd.LocalPath).DoReplace("\\", "/");

            return path;
        }

        /// <summary>
        /// E.g. with ROOT C:\site, "img/a.png" matches no virtual directory, becomes img\a.png and
        /// maps to C:\site\img\a.png; UNC paths and drive paths like D:\data pass through
        /// untouched.
        /// </summary>
        public virtual string MapPath(string path)
        {
            if (path == null)
                path = String.Empty;

            // A null or empty path maps to a fixed files\null location under ROOT, not to ROOT
            // itself.
            if (path.IsEmpty())
                return ROOT + "\\files\\null";

            if (path.StartsWith(@"\\"))
                return path;

            if (path.Left(2).Right(1) == @":")
                return path;

            path = path.EnsureNoTrailingSlash();

            // do we have a virtual directory that is a parent of the path?
            var vd = VirtualDirectories.Values.Where(v => path.StartsWith(v.PublicPath)).OrderByDescending(v => v.PublicPath.Length).FirstOrDefault();
            if (vd != null)
                return vd.LocalPath + path.StripStarting(vd.PublicPath).DoReplace(@"/", @"\");

            if (path.Exists("/"))
                path = path.DoReplace("/", @"\");

            return MapPathResult(path);
        }

        protected virtual string MapPathResult(string path)
        {
            if (path.Left(1) == "\\")
                return ROOT + path;

            return ROOT + "\\" + path;
        }
        #endregion        
        #endregion      

        #region FileSystem
        private Lazy<iFileSystem> _FileSystem { get; }
        public iFileSystem FileSystem => _FileSystem.Value;

        public virtual iFileSystem FileSystemGetter()
        {
            return new FileSystem(this);
        }

        public string ROOT { get; }
        #endregion

        #region VirtualDirectories
        public ConcurrentDictionary<string, VirtualDirectory> VirtualDirectories { get; } = new ConcurrentDictionary<string, VirtualDirectory>();
        #endregion
        #endregion
    } // Default
} // namespace Selmelio.Core.Context
