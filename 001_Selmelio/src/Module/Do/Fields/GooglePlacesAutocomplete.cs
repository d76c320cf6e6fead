using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A search box for an address, answered in the browser by Google Places with the API key
    /// given. When a place is chosen, the client fills the form's address fields named in the
    /// mappings.
    /// </summary>
    public class GooglePlacesAutocomplete : InputField
    {
        public const string TypeName = "googlePlacesAutocomplete";

        public GooglePlacesAutocomplete()
        {
            SetCustomType(TypeName);
            IsRequired = false;
            JavascriptResources = new[]
            {
                "/functions/modules/pages3/google-maps-places/google-maps-places-autocomplete-field.js".ToJavascriptResourcePath()
            };
        }

        public GooglePlacesAutocomplete(string variable, string question) : this()
        {
            Variable = variable;
            Question = question;
        }

        [JsonProperty("apiKey")]
        public string APIKey { get; set; }

        [JsonProperty("mappings")]
        public AddressAutoCompleteFieldMappings Mappings { get; set; } = new AddressAutoCompleteFieldMappings();

        /// <summary>
        /// Sets the fields the chosen address is written to, and returns this field.
        /// </summary>
        public InputField WithMappings(AddressAutoCompleteFieldMappings mappings)
        {
            Mappings = mappings;
            return this;
        }
    }
}
