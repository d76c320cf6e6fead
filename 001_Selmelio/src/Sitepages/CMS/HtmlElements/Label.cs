/*
 * Label element whose for attribute is set by both constructors, to an empty string when no DOM id
 * is given.
 */
namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Label : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "label";

        #endregion

        #region CONSTRUCTORS

        public Label() : base("label") { For = ""; }

        public Label(string forDomId) :base("label") { For = forDomId; }

        #endregion

        #region METHODS

        public override System.Collections.Generic.Dictionary<string, string> AttributesGetter()
        {
            return new System.Collections.Generic.Dictionary<string, string>();
        }

        #endregion

        #region PROPERTIES

        public string For
        {
            // Reads the dictionary directly; this works because both constructors write the for
            // entry, and once that entry is removed the getter throws.
            get => Attributes["for"];
            set => Attributes["for"] = value;
        }

        #endregion


    }
}
