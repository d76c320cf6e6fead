using System.Globalization;
using Newtonsoft.Json;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A number, with an optional step between values and optional bounds; a bound that is not
    /// set is not sent.
    /// </summary>
    public class NumberField : InputField
    {
        public NumberField()
        {
            Type = InputFieldTypes.Number;
        }

        public NumberField(string variable, string question)
            : base(InputFieldTypes.Number, variable, question)
        {
        }

        public NumberField(string variable, string question, double currentValue)
            : base(InputFieldTypes.Number, variable, question, currentValue.ToString(CultureInfo.InvariantCulture))
        {
        }

        [JsonProperty("step", NullValueHandling = NullValueHandling.Ignore)]
        public double? Step { get; set; }

        [JsonProperty("minimum", NullValueHandling = NullValueHandling.Ignore)]
        public double? Minimum { get; set; }

        [JsonProperty("maximum", NullValueHandling = NullValueHandling.Ignore)]
        public double? Maximum { get; set; }
    }
}
