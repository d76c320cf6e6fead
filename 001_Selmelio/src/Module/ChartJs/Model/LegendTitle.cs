using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// Title drawn inside the legend. Each null property is dropped from the JSON.
    /// </summary>
    public class LegendTitle : iSerializable
    {
        #region ATTRIBUTES

        /// <summary>
        /// Colour string passed through unchanged.
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <summary>
        /// Is the legend title displayed
        /// </summary>
        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Display { get; set; }

        /// <summary>
        /// Padding around the legend title
        /// </summary>
        [JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
        public int? Padding { get; set; }

        /// <summary>
        /// Legend Title
        /// </summary>
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        /// <summary>
        /// Font used for legend title
        /// </summary>
        [JsonProperty("font", NullValueHandling = NullValueHandling.Ignore)]
        public string Font { get; set; }

        #endregion
    }
}
