/*
 * Element for the i tag with no default attributes; IIcon builds on it to render Font Awesome
 * icons, and it always renders an end tag.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class I : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "i";

        #endregion

        #region CONSTRUCTORS

        public I() : base("i") { }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion


    }
}
