/*
 * Holds the settings and contents of one calendar for JSON output through Newtonsoft attributes.
 * Typed properties such as the DateTime, the TimeSpans and the view enums are marked JsonIgnore,
 * and each is exposed by a read-only companion prefixed with an underscore that converts it to a
 * string: ISO 8601 for the date, a view name for views, and hours, minutes and seconds for time
 * spans.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
    public class Data : iSerializable
    {
        /// <summary>
        /// TimeSpan format of hours, minutes and seconds with escaped colons: the 30-minute default
        /// gives "00:30:00", and since hh leaves out whole days, a span of one day and two hours
        /// would give "02:00:00".
        /// </summary>
        [JsonIgnore]
        private const string TimeConversionFormat = "{0:hh\\:mm\\:ss}";

        [JsonProperty("editable")]
        public bool IsEditable { get; set; }

        [JsonProperty("defaultDate")]
        public string _DefaultDate { get { return DefaultDate.ToIso8601(); } }

        [JsonIgnore]
        public DateTime DefaultDate { get; set; } = DateTime.Now;

        [JsonIgnore]
        public Views DefaultView { get; set; }

        [JsonProperty("defaultView")]
        public string _DefaultView { get { return DefaultView.ToName(); } }

        [JsonIgnore]
        public List<Views> AvailableViews { get; set; } = new List<Views>();


        /// <summary>
        /// View names are joined by commas in list order, so two available views give
        /// "first,second".
        /// </summary>
        [JsonProperty("views")]
        public string _Views { get { return AvailableViews.Select(v => v.ToName()).ToList().Join(","); } }

        [JsonProperty("selectable")]
        public bool IsSelectable { get; set; } = true;

        [JsonProperty("selectHelper")]
        public bool SelectHelper { get; set; } = true;

        [JsonProperty("allDaySlot")]
        public bool AllDaySlot { get; set; }

        [JsonIgnore]
        public TimeSpan SlotDuration { get; set; } = new TimeSpan(0, 30, 0);

        [JsonProperty("slotDuration")]
        public string _SlotDuration { get { return string.Format(TimeConversionFormat, SlotDuration); } }

        [JsonIgnore]
        public TimeSpan MinimumTime { get; set; } = new TimeSpan(6, 0, 0);

        [JsonProperty("minTime")]
        public string _MinimumTime { get { return string.Format(TimeConversionFormat, MinimumTime); } }

        [JsonIgnore]
        public TimeSpan MaximumTime { get; set; } = new TimeSpan(23, 30, 0);

        [JsonProperty("maxTime")]
        public string _MaximumTime { get { return string.Format(TimeConversionFormat, MaximumTime); } }


        [JsonProperty("aspectRatio")]
        public double AspectRatio { get; set; } = 2.7;

        [JsonProperty("resourceLabelText")]
        public string ResourceLabelText { get; set; } = string.Empty;

        [JsonProperty("eventLimit")]
        public bool EventLimit { get; set; }


        [JsonIgnore]
        public bool IsResourceGroupingEnabled { get; set; }

        /// <summary>
        /// Emits "group" only when grouping is enabled, which matches the JSON name of
        /// Resource.Group, and an empty string otherwise.
        /// </summary>
        [JsonProperty("resourceGroupField")]
        public string ResourceGroupField
        {
            get
            {
                if (!IsResourceGroupingEnabled)
                    return string.Empty;

                return "group";
            }
        }

        [JsonProperty("resources")]
        public List<Resource> Resources { get; set; } = new List<Resource>();

        [JsonProperty("events")]
        public List<Event> Events { get; set; } = new List<Event>();

        [JsonProperty("weekends")]
        public bool Weekends { get; set; } = true;
    }

}
