/*
 * Plain div element with no default attributes; rendering, classes and children all come from
 * HtmlBaseElement, so an empty Div renders as a start tag, an end tag and a newline.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Div : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "div";

        #endregion

        #region CONSTRUCTORS

        public Div() : base("div") { }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion
    }
}
