/*
 * One calendar entry as serialized to JSON. The constructor takes the spid and background colour
 * from the item's datastore and the id and name from the item; start and end keep
 * default(DateTime) until they are set.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
    public class Event : iSerializable
    {
        public Event(OfItem item)
        {
            Spid = item.DatastoreItem.Datastore.Spid;
            Id = item.Id;
            Name = item.Name;
            // Replaces the default background colour, while BorderColor keeps its own default, so
            // border and fill can differ.
            BackgroundColor = item.DatastoreItem.Datastore.Color;
        }

		[JsonProperty("spid")]
        public string Spid { get; set; } = string.Empty;

        [JsonProperty("id")]
        public int Id { get; set; } 

        /// <summary>
        /// Not set by the constructor, so it stays 0 unless assigned.
        /// </summary>
        [JsonProperty("resourceId")]
        public int ResourceId { get; set; }

        [JsonProperty("title")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Carries no JSON name and is never serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsEnabled { get; set; } = true;

        [JsonIgnore]
        public DateTime Starts { get; set; }

        /// <summary>
        /// DateTime values reach JSON only through these ISO 8601 strings.
        /// </summary>
        [JsonProperty("start")]
        public string _Starts { get { return Starts.ToIso8601(); } }

        [JsonIgnore]
        public DateTime Ends { get; set; }

        [JsonProperty("end")]
        public string _Ends { get { return Ends.ToIso8601(); } }

        [JsonProperty("allDay")]
        public bool IsAllDay { get; set; }

        [JsonProperty("textColor")]
        public string FontColor { get; set; } = "#FFFFFF";

        [JsonProperty("backgroundColor")]
        public string BackgroundColor { get; set; } = "#448AFF";

        [JsonProperty("borderColor")]
        public string BorderColor { get; set; } = "#448AFF";

        [JsonProperty("editable")]
        public bool IsEditable { get; set; } = true;

        [JsonProperty("className")]
        public string Class { get; set; } = string.Empty;

        [JsonProperty("overlap")]
        public bool IsOverlappable { get; set; } = true;

        [JsonProperty("rendering")]
        public string Rendering
        {
            get
            {
                // IsBackground itself is ignored by JSON and reaches the output only through this
                // string.
                if (!IsBackground) return string.Empty;
                return "background";
            }
        }

        [JsonIgnore]
        public bool IsBackground { get; set; }

        [JsonProperty("isDeletable")]
        public bool IsDeletable { get; set; } = true;
    }
}
