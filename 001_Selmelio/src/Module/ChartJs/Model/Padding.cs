using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// https://www.chartjs.org/docs/latest/general/padding.html
    /// Padding in pixels on each side; unset sides are left out, so the chart script uses 0 for them.
    /// </summary>
    public class Padding : iSerializable
    {
        public Padding()
        {
        }

        /// <summary>
        /// Order follows CSS: top, right, bottom, left.
        /// </summary>
        public Padding(int top, int right, int bottom, int left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }

        [JsonProperty("top", NullValueHandling = NullValueHandling.Ignore)]
        public int? Top { get; set; }

        [JsonProperty("right", NullValueHandling = NullValueHandling.Ignore)]
        public int? Right { get; set; }

        [JsonProperty("bottom", NullValueHandling = NullValueHandling.Ignore)]
        public int? Bottom { get; set; }

        [JsonProperty("left", NullValueHandling = NullValueHandling.Ignore)]
        public int? Left { get; set; }
    } // Padding
}
