/*
 * Unordered list element with no default attributes; items are added as children through the queue
 * and render in insertion order.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class UL : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "ul";

        #endregion

        #region CONSTRUCTORS

        public UL() : base("ul") { }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion


    }
}
