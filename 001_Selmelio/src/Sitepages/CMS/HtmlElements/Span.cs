/*
 * Span element with no default attributes; the text constructor puts its argument into the single
 * raw text child.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Span : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "span";

        #endregion

        #region CONSTRUCTORS

        public Span() : base("span") { }

        public Span(string innerText):base("span") {
            AddInnerText(innerText);
        }

        #endregion

        #region METHODS

        public override System.Collections.Generic.Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion
    }
}
