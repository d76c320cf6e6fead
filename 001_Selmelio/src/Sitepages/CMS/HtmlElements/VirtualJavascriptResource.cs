/*
 * Script that renders its JavaScript inline instead of loading a file: the virtual path only
 * appears as a data-virtual-src attribute, and Contents returns the string given to the
 * constructor.
 */
using System;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class VirtualJavascriptResource : Script
    {
        #region ADDITIONAL COLUMNS
        private string Content { get; }
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The base constructor still checks virtualPath against the file system; ToHtml here does
        /// not use that result.
        /// </summary>
        public VirtualJavascriptResource(iWebsite website, string virtualPath, string javascript) : base(website, virtualPath)
        {
            Content = javascript;
            IsResource = true;
        }

        #endregion

        #region METHODS

        public override string ContentsGetter()
        {
            return Content;
        }

        public override string ToHtml()
        {
            return "<script type=\"text/javascript\" data-virtual-src=\"" + Url + "\">" + Contents + "</script>" + System.Environment.NewLine;
        }

        #endregion
    }
}
