/*
 * Describes one chart axis for JSON output, nesting grid, title, tick, time and realtime option
 * objects. Enum-typed properties are hidden from the serializer and exposed through read-only
 * string twins built with ToName, and nullable values left unset are omitted. ScaleRealtime builds
 * its hook object from a data handler when it is serialized rather than storing it.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs.Model
{
    public class Scale : iSerializable
    {
        public enum Types { linear, logarithmic, time, realtime }
        public enum Positions { left, right }

        #region ATTRIBUTES

        [JsonIgnore]
        public Types? Type { get; set; }

        /// <summary>
        /// Null when Type is unset, so the type key is dropped rather than written as null.
        /// </summary>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string _Type => Type?.ToName();

        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Display { get; set; }

        [JsonIgnore]
        public Positions? Position { get; set; }

        /// <summary>
        /// Same pattern as _Type: an unset Position leaves no position key.
        /// </summary>
        [JsonProperty("position", NullValueHandling = NullValueHandling.Ignore)]
        public string _Position => Position?.ToName();

        [JsonProperty("stacked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsStacked { get; set; }

        [JsonProperty("grid", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleGrid Grid { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleTitle Title { get; set; }

        /// <summary>
        /// Adjustment used when calculating the minimum data value.
        /// </summary>
        [JsonProperty("suggestedMin", NullValueHandling = NullValueHandling.Ignore)]
        public int? SuggestedMinimum { get; set; }

        /// <summary>
        /// Adjustment used when calculating the maximum data value.
        /// </summary>
        [JsonProperty("suggestedMax", NullValueHandling = NullValueHandling.Ignore)]
        public int? SuggestedMaximum { get; set; }

        [JsonProperty("ticks", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleTicks Ticks { get; set; }

        [JsonProperty("reverse", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Reverse { get; set; }

        /// <summary>
        /// Hard bounds use double, unlike the integer suggested bounds above.
        /// </summary>
        [JsonProperty("min", NullValueHandling = NullValueHandling.Ignore)]
        public double? Minimum { get; set; }

        [JsonProperty("max", NullValueHandling = NullValueHandling.Ignore)]
        public double? Maximum { get; set; }

        /// <summary>
        /// Nested option objects are emitted only when assigned.
        /// </summary>
        [JsonProperty("time", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleTime Time { get; set; }

        /// <summary>
        /// If true, extra space is added to the both edges and the axis is scaled to fit into the chart area. This is set to true for a bar chart by default.
        /// </summary>
        [JsonProperty("offset", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Offset { get; set; }

        /// <summary>
        /// Realtime scale specific options
        /// </summary>
        [JsonProperty("realtime", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleRealtime Realtime { get; set; }

        #endregion
    }

    /// <summary>
    /// Unlike the other model classes here, Name and ItemId carry no null-ignore rule on their
    /// attributes.
    /// </summary>
    public class ScaleRealtimeHook : iSerializable
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("itemid")]
        public int? ItemId { get; set; }
    }

    public class ScaleRealtime : iSerializable
    {
        /// <summary>
        /// The handler is the only constructor argument; Delay, Duration and Refresh stay null and
        /// are omitted unless set.
        /// </summary>
        public ScaleRealtime(RealtimeDataHandler dataHandler) => DataHandler = dataHandler;

        [JsonIgnore]
        public RealtimeDataHandler DataHandler { get; set; }

        /// <summary>
        /// Computed on each read from DataHandler, so it reflects the handler at serialization
        /// time; a null handler yields null and drops the hook key.
        /// </summary>
        [JsonProperty("hook", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleRealtimeHook Hook => DataHandler?.ToHook();

        [JsonProperty("delay", NullValueHandling = NullValueHandling.Ignore)]
        public int? Delay { get; set; }

        [JsonProperty("duration", NullValueHandling = NullValueHandling.Ignore)]
        public int? Duration { get; set; }

        [JsonProperty("refresh", NullValueHandling = NullValueHandling.Ignore)]
        public int? Refresh { get; set; }
    }
}
