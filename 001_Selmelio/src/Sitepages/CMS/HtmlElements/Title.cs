/*
 * Title element whose content is the text given to the constructor, stored as its raw text child
 * and passed through unchanged between the title tags.
 */
namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Title : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "title";

        #endregion

        #region CONSTRUCTORS

        public Title(string title) : base("title")
        {
            AddInnerText(title);
        }

        #endregion

        #region METHODS

        public override System.Collections.Generic.Dictionary<string, string> AttributesGetter()
        {
            return new System.Collections.Generic.Dictionary<string, string>();
        }

        #endregion


    }
}
