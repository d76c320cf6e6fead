using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// https://www.chartjs.org/docs/latest/configuration/title.html
    /// </summary>
    public class Title : iSerializable
    {
        #region ATTRIBUTES

        /// <summary>
        /// Is the title shown?
        /// </summary>
        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Display { get; set; }

        /// <summary>
        /// Title text to display. If specified as an array, text is rendered on multiple lines.
        /// </summary>
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        /// <summary>
        /// Color of text
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <summary>
        /// Hidden from JSON. Its value is sent as the lowercased name through _Alignment.
        /// </summary>
        [JsonIgnore]
        public Alignments? Alignment { get; set; }

        /// <summary>
        /// Null when Alignment is unset, so "align" is omitted.
        /// </summary>
        [JsonProperty("align", NullValueHandling = NullValueHandling.Ignore)]
        public string _Alignment => Alignment?.ToName().ToLower();

        /// <summary>
        /// Marks that this box should take the full width of the canvas (pushing down other boxes). This is unlikely to need to be changed in day-to-day use.
        /// </summary>
        [JsonProperty("fullSize", NullValueHandling = NullValueHandling.Ignore)]
        public bool? FullSize { get; set; }

        /// <summary>
        /// Serialized only via _Position, in lowercase.
        /// </summary>
        [JsonIgnore]
        public Positions? Position { get; set; }

        /// <summary>
        /// Lowercased name of Position. It is left out when Position is null.
        /// </summary>
        [JsonProperty("position", NullValueHandling = NullValueHandling.Ignore)]
        public string _Position => Position?.ToName().ToLower();

        /// <summary>
        /// Padding around the title
        /// </summary>
        [JsonProperty("padding", NullValueHandling = NullValueHandling.Ignore)]
        public int? Padding { get; set; }

        #endregion
    }
}
