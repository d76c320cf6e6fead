/*
 * An i element whose class attribute is derived from an icon name, so cog gives class fa fa-cog.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class IIcon : I
    {
        #region CONSTRUCTORS

        public IIcon(string fontAwesomeIcon)
        {
            Type = fontAwesomeIcon;
        }

        #endregion

        #region PROPERTIES

        private string _Type;

        public string Type
        {
            get => _Type;
            set
            {
                _Type = value;

                // The class attribute is overwritten, not merged, so classes added before a later
                // change of Type are lost.
                Attributes["class"] = "fa fa-" + value;
            }
        }


        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion
    }
}
