using Newtonsoft.Json;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A button in the form that asks for nothing: a click sends Action to the server.
    /// </summary>
    public class ButtonField : InputField
    {
        public const string TypeName = "button";

        public ButtonField()
        {
            SetCustomType(TypeName);
            IsRequired = false;
        }

        public ButtonField(string action) : this()
        {
            Action = action;
        }

        [JsonProperty("action")]
        public string Action { get; set; }
    }
}
