/*
 * Time-axis options nested in a Scale, with the unit enum sent as a string through _Unit;
 * ToolTipFormat, unlike the other properties, has a non-null default, so tooltipFormat is written
 * unless it is set to null.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    public class ScaleTime : iSerializable
    {
        public enum Units { day }

        #region ATTRIBUTES

        [JsonIgnore]
        public Units? Unit { get; set; }

        [JsonProperty("unit", NullValueHandling = NullValueHandling.Ignore)]
        public string _Unit => Unit?.ToName();

        /// <summary>
        /// See https://momentjs.com/docs/#/parsing/string-format/
        /// </summary>
        [JsonProperty("tooltipFormat", NullValueHandling = NullValueHandling.Ignore)]
        public string ToolTipFormat { get; set; } = "DD T";

        #endregion
    }
}
