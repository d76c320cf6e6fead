/*
 * Option element with a value attribute and label text, whose selected state is mirrored as a bare
 * selected attribute.
 */
namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Option : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "option";

        #endregion

        #region CONSTRUCTORS

        public Option(string value, string label) : base("option")
        {
            Attributes["value"] = value;

            AddInnerText(label);
        }

        public Option(string value, string label, bool isSelected):base("option")
        {
            Attributes["value"] = value;

            AddInnerText(label);

            IsSelected = isSelected;
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Setting IsSelected stores the flag and adds or removes the attribute; setting true twice
        /// still leaves a single attribute.
        /// </summary>
        private bool _IsSelected;

        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;

                if (_IsSelected)
                {
                    if (Attributes.ContainsKey("selected") == false)
                    {
                        // A null value makes the attribute render as the bare word selected.
                        Attributes["selected"] = null;
                    }
                }
                else if (Attributes.ContainsKey("selected"))
                {
                    Attributes.Remove("selected");
                }
            }
        }

        public override System.Collections.Generic.Dictionary<string, string> AttributesGetter()
        {
            return new System.Collections.Generic.Dictionary<string, string>();
        }

        #endregion


    }
}
