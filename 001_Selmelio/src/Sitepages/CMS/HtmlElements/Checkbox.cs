/*
 * Renders an input element whose type attribute is checkbox, with no other default attributes.
 */
using Selmelio.Sitepages.CMS.HtmlElements;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Checkbox : Input
    {
        #region METHODS

        public Checkbox():base("input")
        {
            // The base constructor writes its own argument as the type attribute; this call then
            // replaces that value with checkbox.
            AddAttribute("type", "checkbox");
        }

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion
    }
}
