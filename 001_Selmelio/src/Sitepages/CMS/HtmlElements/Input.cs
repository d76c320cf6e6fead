/*
 * Input element whose Type property and type attribute are set together, built either from a type
 * name or from an InputField that supplies type, placeholder, name, a required flag and extra
 * attributes.
 */
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Input : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "input";

        #endregion

        #region CONSTRUCTORS

        public Input(string type) : base("input")
        {
            Type = type;

            // The placeholder attribute is always present, empty by default, so it renders even
            // when unused.
            Attributes["placeholder"] = "";
        }

        public Input(Selmelio.Module.Do.InputField inputField):base("input")
        {
            // Every field type other than Password renders as a text input.
            Type = "text";
            if (inputField.Type == InputFieldTypes.Password)
            {
                Type = "password";
            }

            Attributes["placeholder"] = inputField.Question;

            AddAttribute("name", inputField.Variable);

            if (inputField.IsRequired)
            {
                // data-required is written only for required fields and then carries true.
                AddAttribute("data-required", inputField.IsRequired.ToString().ToLower());
            }

            // Extra attributes are applied last and overwrite earlier ones with the same key; an
            // entry named type changes the rendered attribute but not the Type property.
            foreach (var attribute in inputField.Attributes)
            {
                AddAttribute(attribute.Key, attribute.Value);
            }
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

                Attributes["type"] = value;
            }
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
