/*
 * Grid-line options for one axis, serialized as the grid object under a Scale; every property is
 * nullable and left out of the JSON when unset.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    public class ScaleGrid : iSerializable
    {
        #region ATTRIBUTES

        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Display { get; set; }

        [JsonProperty("drawBorder", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DrawBorder { get; set; }

        [JsonProperty("drawTicks", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DrawTicks { get; set; }

        [JsonProperty("drawOnChartArea", NullValueHandling = NullValueHandling.Ignore)]
        public bool? DrawOnChartArea { get; set; }

        /// <summary>
        /// Passed through as a raw string with no format check.
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        #endregion
    }
}
