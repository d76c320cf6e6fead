/*
 * Inline script element: the JavaScript goes in as the text child, and the type attribute is
 * seeded when Attributes is first read.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class ScriptTag : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "script";

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// An empty ScriptTag still renders a start and an end tag because the closing tag stays
        /// required.
        /// </summary>
        public ScriptTag():base("script") { }

        public ScriptTag(string innerJavascript):base("script")
        {
            AddInnerText(innerJavascript);
        }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            var result = new Dictionary<string, string>();

            result.Add("type", "text/javascript");

            return result;
        }

        #endregion

    }
}
