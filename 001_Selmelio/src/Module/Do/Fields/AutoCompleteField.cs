using System;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A text box that offers suggestions while typing. The client asks the "do-autocomplete"
    /// action with the provider's name and the typed term; the posted value is the chosen
    /// suggestion's value.
    /// </summary>
    public class AutoCompleteField : InputField
    {
        public const string TypeName = "autoComplete";
        public const string DefaultAction = "do-autocomplete";
        public const string SelectionInputsAction = "do-autocomplete-selection-inputs";

        public AutoCompleteField()
        {
            SetCustomType(TypeName);
        }

        /// <summary>
        /// A field answered by the provider TProvider, a subclass of AutoCompleteProvider of the
        /// request type it serves.
        /// </summary>
        public static AutoCompleteField New<TProvider>(string question, string variable)
        {
            var providerType = typeof(TProvider);
            return new AutoCompleteField
            {
                Question = question,
                Variable = variable,
                Provider = providerType.FullName,
                RequestType = GetRequestType(providerType)?.FullName
            };
        }

        /// <summary>
        /// The full name of the provider class, which the autocomplete actions look providers up
        /// by.
        /// </summary>
        [JsonProperty("provider")]
        public string Provider { get; set; }

        /// <summary>
        /// The full name of the request type the provider answers (a website request or a
        /// back-office request), which tells the client where to send the term.
        /// </summary>
        [JsonProperty("requestType")]
        public string RequestType { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; } = DefaultAction;

        [JsonProperty("selectionInputsAction")]
        public string SelectionInputs { get; set; } = SelectionInputsAction;

        /// <summary>
        /// The request type argument of the AutoCompleteProvider the type derives from.
        /// </summary>
        private static Type GetRequestType(Type providerType)
        {
            for (var t = providerType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(AutoCompleteProvider<>))
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return null;
        }
    }
}
