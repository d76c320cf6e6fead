/*
 * Tick options for an axis, holding only a color string, serialized under a Scale's ticks key and
 * omitted when unset.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// https://www.chartjs.org/docs/latest/axes/radial/linear.html#tick-configuration
    /// </summary>
    public class ScaleTicks : iSerializable
    {
        #region ATTRIBUTES

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        #endregion
    }
}
