using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// Chart legend options. Every property left null is left out of the JSON, so the chart
    /// library's own default applies.
    /// </summary>
    public class Legend : iSerializable
    {
        #region ATTRIBUTES

        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Display { get; set; }

        /// <summary>
        /// The enum is not written directly. The lowercased name is sent through _Position instead.
        /// </summary>
        [JsonIgnore]
        public Positions? Position { get; set; }

        /// <summary>
        /// Lowercases the enum name (ChartArea becomes chartArea) to match the option values the browser side expects. Null when
        /// Position is unset, so the key is dropped.
        /// </summary>
        [JsonProperty("position", NullValueHandling = NullValueHandling.Ignore)]
        public string _Position => Position == Positions.ChartArea ? "chartArea" : Position?.ToName().ToLower();

        /// <summary>
        /// Serialized only through _Alignment, in lowercase.
        /// </summary>
        [JsonIgnore]
        public Alignments? Alignment { get; set; }

        /// <summary>
        /// Lowercased name of Alignment. It is omitted when Alignment is null.
        /// </summary>
        [JsonProperty("align", NullValueHandling = NullValueHandling.Ignore)]
        public string _Alignment => Alignment?.ToName().ToLower();

        /// <summary>
        /// The maximum height of the legend, including fullSize boxes.
        /// </summary>
        [JsonProperty("maxHeight", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxHeight { get; set; }

        [JsonProperty("maxWidth", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxWidth { get; set; }

        [JsonProperty("fullSize", NullValueHandling = NullValueHandling.Ignore)]
        public bool? FullSize { get; set; }

        [JsonProperty("reverse", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Reverse { get; set; }

        [JsonProperty("rtl", NullValueHandling = NullValueHandling.Ignore)]
        public bool? RightToLeft { get; set; }

        /// <summary>
        /// Nested label options. A null object leaves the whole "labels" key out.
        /// </summary>
        [JsonProperty("labels", NullValueHandling = NullValueHandling.Ignore)]
        public LegendLabels Labels { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public LegendTitle Title { get; set; }

        #endregion
    }
}
