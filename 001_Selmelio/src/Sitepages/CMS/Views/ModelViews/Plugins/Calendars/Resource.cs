/*
 * A calendar resource serialized to JSON with defaults for colour and width. Its "group" property
 * is the field that Data.ResourceGroupField names when grouping is enabled.
 */
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars {
    public class Resource : iSerializable
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("eventColor")]
        public string Color { get; set; } = "#448aff";

        [JsonProperty("spid")]
        public string Spid { get; set; } = string.Empty;

        [JsonProperty("width")]
        public int Width { get; set; } = 170;

        [JsonProperty("group")]
        public string Group { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;
    }
}
