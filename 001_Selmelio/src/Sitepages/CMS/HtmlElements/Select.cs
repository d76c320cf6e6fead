/*
 * Select element filled with Option children, either from an InputField or from a single
 * placeholder label.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Select : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "select";

        #endregion

        #region CONSTRUCTORS

        public Select():base("select")
        {
            
        }

        public Select(Selmelio.Module.Do.InputField inputField) : base("select")
        {
            foreach (var option in inputField.Options)
            {
                // An option is marked selected when its value equals the field's current value, so
                // repeated values can mark more than one.
                this.AddOption(option.Value, option.Label, inputField.Value == option.Value);
            }

            AddAttribute("name", inputField.Variable);

            // Extra attributes come after name, so an entry named name overrides it.
            foreach (var attribute in inputField.Attributes)
            {
                AddAttribute(attribute.Key, attribute.Value);
            }
        }

        public Select(string label) : base("select")
        {
            // The single option has value 0 and is not selected.
            AddOption("0", label, false);
        }

        #endregion

        #region METHODS

        public Option AddOption(string value, string label, bool isSelected)
        {
            var result = new Option(value, label);

            result.IsSelected = isSelected;

            InnerElements.Enqueue(result);

            return result;
        }

        public override System.Collections.Generic.Dictionary<string, string> AttributesGetter()
        {
            return new System.Collections.Generic.Dictionary<string, string>();
        }

        #endregion


    }
}
