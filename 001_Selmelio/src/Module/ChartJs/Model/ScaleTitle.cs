using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// Axis title settings. Null values are omitted.
    /// </summary>
    public class ScaleTitle : iSerializable
    {
        #region ATTRIBUTES

        /// <summary>
        /// Is the scale title shown?
        /// </summary>
        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Display { get; set; }

        /// <summary>
        /// Name to display on scale. If specified as an array, text is rendered on multiple lines.
        /// </summary>
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        /// <summary>
        /// Color of text
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <summary>
        /// See Fonts
        /// </summary>
        [JsonProperty("font", NullValueHandling = NullValueHandling.Ignore)]
        public Font Font { get; set; }

        /// <summary>
        /// A structured Padding object, unlike the plain numbers used in the legend and title
        /// classes.
        /// </summary>
        [JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
        public Padding Padding { get; set; }

        #endregion
    }
}
