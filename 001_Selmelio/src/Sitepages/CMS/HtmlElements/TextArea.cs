/*
 * Textarea element that can take its name and placeholder from an InputField, with no default
 * attributes.
 */
namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class TextArea : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "textarea";

        #endregion

        #region CONSTRUCTORS

        public TextArea():base("textarea") { }

        public TextArea(Selmelio.Module.Do.InputField inputField) : base("textarea")
        {
            AddAttribute("name", inputField.Variable);

            AddAttribute("placeholder", inputField.Question);

            // Extra field attributes are applied after name and placeholder and replace them when
            // a key matches.
            foreach (var attribute in inputField.Attributes)
            {
                AddAttribute(attribute.Key, attribute.Value);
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
