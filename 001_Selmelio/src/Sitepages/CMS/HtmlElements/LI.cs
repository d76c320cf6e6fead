/*
 * List item element with no default attributes; its text and children come from HtmlBaseElement,
 * and it always renders an end tag.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class LI : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "li";

        #endregion

        #region CONSTRUCTORS

        public LI() : base("li") { }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }


    #endregion
}
}
