using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// Options for the legend entries. Null values are omitted from the JSON.
    /// </summary>
    public class LegendLabels : iSerializable
    {
        #region ATTRIBUTES

        /// <summary>
        /// Width of coloured box
        /// </summary>
        [JsonProperty("boxWidth", NullValueHandling = NullValueHandling.Ignore)]
        public int? BoxWidth { get; set; }

        /// <summary>
        /// Height of the coloured box
        /// </summary>
        [JsonProperty("boxHeight", NullValueHandling = NullValueHandling.Ignore)]
        public int? BoxHeight { get; set; }

        /// <summary>
        /// Font color for legend labels
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <summary>
        /// Font properties for the legend (see "Fonts")
        /// </summary>
        [JsonProperty("font", NullValueHandling = NullValueHandling.Ignore)]
        public string Font { get; set; }

        /// <summary>
        /// Padding between rows of colored boxes
        /// </summary>
        [JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
        public int? Padding { get; set; }

        /// <summary>
        /// Determines whether the legend will show line or point styles (true) or will be represented by rectangles (false)
        /// </summary>
        [JsonProperty("usePointStyle", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UsePointStyle { get; set; }

        /// <summary>
        /// Sends the enum name exactly as declared, with no lowercasing, unlike the position and
        /// align values elsewhere.
        /// </summary>
        [JsonProperty("pointStyle", NullValueHandling = NullValueHandling.Ignore)]
        public string _PointStyle => PointStyle?.ToName();

        /// <summary>
        /// Hidden from JSON. Its value reaches the output only through _PointStyle.
        /// </summary>
        [JsonIgnore]
        public PointStyles? PointStyle { get; set; }

        /// <summary>
        /// Written from the enum directly, not through a name-converting property as PointStyle is.
        /// </summary>
        [JsonProperty("textAlign", NullValueHandling = NullValueHandling.Ignore)]
        public TextAlignments? TextAlignment { get; set; }

        #endregion
    }
}
