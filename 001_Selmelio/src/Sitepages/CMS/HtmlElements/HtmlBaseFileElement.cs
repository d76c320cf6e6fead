/*
 * Base for elements that point at a file by URL, such as stylesheets and scripts. It decides
 * whether the URL is local, checks existence once through the website file system, and uses the
 * file's last write time to build a cache-busting query parameter for the rendered URL. Rendering
 * produces nothing when existence checking is on and the file is missing, and Contents reads the
 * file text lazily from the website resources or the file system.
 */
using Selmelio.Core;
using System;
using System.IO;
using System.Linq;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public abstract class HtmlBaseFileElement : HtmlBaseElement
    {

        #region CONSTRUCTORS

        public HtmlBaseFileElement(iWebsite website, string elementType, string url):base(elementType)
        {
            this.WEBSITE = website;

            this.Url = url;

            // Reading Exists here runs the existence check during construction, so a missing or
            // non-local file is marked as not included in compile from the start.
            if (!Exists)
            {
                IsIncludedInCompile = false;
            }
        }

        #endregion

        #region PROPERTIES

        public iWebsite WEBSITE { get; }

        public string Url { get; set; }

        public bool ExistenceChecking { get; set; } = true;

        public bool IsIncludedInCompile { get; set; } = true;

        private bool IsIncludedInCompileGetter()
        {
            if (IsUrlLocal == false) return false;

            return true;
        }

        public bool IsResource { get; set; }

        /// <summary>
        /// Never marks the not-yet-computed state; the first read caches either the file's last
        /// write time or, when there is no file, the current time.
        /// </summary>
        private DateTime _Date = DateTimeExtensions.Never;

        public DateTime Date
        {
            get
            {
                if(_Date == DateTimeExtensions.Never)
                {
                    if (FileInfo != null)
                    {
                        _Date = FileInfo.LastWriteTime;
                    }
                    else
                    {
                        _Date = DateTime.Now;
                    }
                }

                return _Date;
            }
        }

        public bool IsUrlLocal
        {
            get
            {
                if (StringExtensions.IsEmpty(Url)) return false;

                // A single leading slash means a site-relative path; protocol-relative URLs
                // starting with two slashes and absolute URLs such as https ones count as not
                // local.
                if (Url.StartsWith("/") && !Url.StartsWith("//"))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// -9 means not checked yet; afterwards the field holds the converted result of the check,
        /// and a non-local URL is stored as 0 without asking the file system.
        /// </summary>
        private int _Exists = -9;

        public bool Exists
        {
            get
            {
                if (_Exists == -9)
                {
                    if (IsUrlLocal)
                    {
                        _Exists = Converters.ToInteger(WEBSITE.FILESYSTEM.fileExists(Url));
                    }
                    else
                    {
                        _Exists = 0;
                    }
                }

                return Converters.ToBoolean(_Exists);
            }
        }

        private FileInfo _FileInfo;

        /// <summary>
        /// Created only for a file that exists, from the local path castLocalFile maps the URL to;
        /// it stays null otherwise, which Date and LocalUrl rely on.
        /// </summary>
        private FileInfo FileInfo
        {
            get
            {
                if (_FileInfo == null && Exists)
                {
                    _FileInfo = new FileInfo(WEBSITE.FILESYSTEM.castLocalFile(this.Url));
                }

                return _FileInfo;
            }
        }

        private string _CacheBuster;

        public string CacheBuster
        {
            get
            {
                if (_CacheBuster == null)
                {
                    // Computed once from Date; assigning a value overrides it, and assigning null
                    // makes it compute again on the next read.
                    _CacheBuster = "_d=" + Date.ToTimeStamp();
                }

                return _CacheBuster;
            }
            set => _CacheBuster = value;
        }

        public string UrlWithCacheBuster
        {
            get
            {
                // An existing query string gets the parameter after an ampersand: /a.css becomes
                // /a.css?_d= plus the timestamp, and /a.css?v=2 becomes /a.css?v=2&_d= plus the
                // timestamp.
                if (Url.Contains("?"))
                {
                    return Url + "&" + CacheBuster;
                }
                else
                {
                    return Url + "?" + CacheBuster;
                }
            }
        }

        #endregion

        #region METHODS

        public override string ToHtml()
        {
            // Exists is false for every non-local URL, so an external URL renders nothing unless
            // ExistenceChecking is switched off.
            if (ExistenceChecking && !Exists)
            {
                ConsoleLogger.Important(WEBSITE, GetType(),"File does not exist  [" + this.Url + "]");

                return string.Empty;
            }

            return base.ToHtml();
        }

        private string _Contents;

        public string Contents
        {
            get
            {
                // Loaded once through ContentsGetter, which subclasses override; assigning
                // Contents replaces the cached text, and assigning null makes it load again.
                if (_Contents == null)
                {
                    _Contents = ContentsGetter();
                }

                return _Contents;
            }
            set
            {
                _Contents = value;
            }
        }

        public virtual string ContentsGetter()
        {
            // Resources take precedence over the file system; a URL that is neither a resource nor
            // local yields an empty string.
            if (IsResource)
            {
                return WEBSITE.RESOURCES.Text(this.Url);
            }

            if (IsUrlLocal)
            {
                return WEBSITE.FILESYSTEM.readfile(this.Url);
            }

            return string.Empty;
        }

        public string LocalUrl
        {
            get
            {
                if (FileInfo == null)
                {
                    return string.Empty;
                }

                return FileInfo.FullName;
            }
        }


        #endregion
    }
}
