/*
 * Stylesheet link element for a CSS file. Its attributes carry the text/css type, the stylesheet
 * rel and the cache-busted URL as href, and it renders self-closing. Resource stylesheets bypass
 * this and render a fixed link tag through ToCssResourcePath, and the file contents come back with
 * relative url() references rewritten to paths under the stylesheet's folder.
 */
using Selmelio.Core;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Link : HtmlBaseFileElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "link";

        #endregion

        #region CONSTRUCTORS

        public Link(iWebsite website, string url) : base(website, "link", url)
        {
            RequiresClosingTag = false;
        }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            var result = new Dictionary<string, string>();

            result.Add("type", "text/css");
            result.Add("rel", "stylesheet");
            // The href is captured on the first read of Attributes; later changes to Url or
            // CacheBuster do not reach it.
            result.Add("href", UrlWithCacheBuster);

            return result;
        }

        public override string ToHtml()
        {
            // Resource stylesheets skip both the existence check and the cache buster used by the
            // base rendering.
            if (IsResource)
            {
                return "<link type=\"text/css\" rel=\"stylesheet\" href=\"" + this.Url.ToCssResourcePath() + "\" />" + System.Environment.NewLine;
            }

            return base.ToHtml();
        }

        public override string ContentsGetter()
        {
            return RePathUrlsIn(base.ContentsGetter());
        }

        private string RePathUrlsIn(string data)
        {
            if (data.IsEmpty()) return string.Empty;

            string root = WEBSITE.FILESYSTEM.getURLFolder(Url);

            List<string> paths = data.FindPattern("url\\((.+?)\\)");

            foreach (string path in paths)
            {
                // References containing a colon, such as data URIs or absolute http ones, and
                // those starting with a slash are left alone; with a folder of /files/css,
                // url('fonts/a.ttf') becomes url(/files/css/fonts/a.ttf), dropping the quotes.
                if (path.Contains(":") == false)
                {
                    var stripped = path.Strip("'").Strip("\""); // fonts/helvetica/exo2-bold.ttf
                    if (stripped.StartsWith("/") == false) // fonts/helvetica/exo2-bold.ttf
                    {
                        data = data.DoReplace("url(" + path + ")", "url(" + root + "/" + stripped + ")");
                    }
                }
            }

            return data;
        }

        #endregion

        #region PROPERTIES

        public bool IsSass { get; set; }

        #endregion


    }
}
