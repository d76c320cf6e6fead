/*
 * Script element that loads a JavaScript file by URL, with a cache-busted src, an optional async
 * flag, and a fixed tag for resource scripts.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Script : HtmlBaseFileElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "script";

        #endregion

        #region CONSTRUCTORS

        public Script(iWebsite website, string url) : base(website, "script", url)
        {

        }

        public Script(iWebsite website, string url, bool isAsync) : base(website, "script", url)
        {
            IsAsync = isAsync;
        }

        #endregion

        #region PROPERTIES

        public bool IsAsync { get; set; }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            var result = new Dictionary<string, string>();

            result.Add("type", "text/javascript");

            result.Add("src", UrlWithCacheBuster);

            // async has no value, so it renders as a bare attribute; changing IsAsync after
            // Attributes was first read has no effect.
            if(IsAsync)
            {
                result.Add("async", null);
            }

            return result;
        }

        public override string ToHtml()
        {
            // Resources render through ToJavascriptResourcePath without the existence check or the
            // cache buster.
            if (IsResource)
            {
                return "<script type=\"text/javascript\" src=\"" + this.Url.ToJavascriptResourcePath() + "\"></script>" + System.Environment.NewLine;
            }

            return base.ToHtml();
        }
        #endregion
    }
}
