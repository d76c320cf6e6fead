/*
 * Holds chart interaction options for JSON output; unset values are left out, and Mode is written
 * as a string through _Mode.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    public class Interaction
    {
        #region ATTRIBUTES

        [JsonProperty("intersect", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Intersect { get; set; }

        [JsonIgnore]
        public Modes? Mode { get; set; }

        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public string _Mode => Mode?.ToName();

        public enum Modes { index, nearest }

        #endregion
    }
}
