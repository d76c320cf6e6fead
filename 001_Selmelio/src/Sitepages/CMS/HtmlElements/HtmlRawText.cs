/*
 * Holds plain text as a child element: its tag name is empty, and ToHtml returns the stored string
 * unchanged, without attributes or a trailing newline. HtmlBaseElement finds it by exact type to
 * store InnerText, so one instance per parent carries the text.
 */
using Selmelio.Sitepages.CMS.HtmlElements;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class HtmlRawText : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "";

        #endregion

        #region CONSTRUCTORS

        public HtmlRawText(string rawText):base("")
        {
            RawText = rawText;
        }

        #endregion

        #region PROPERTIES

        public string RawText { get; set; }

        #endregion


        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        public override string ToHtml()
        {
            return RawText;
        }

        #endregion
    }
}
