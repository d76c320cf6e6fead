/*
 * Response that carries one calendar Event under the JSON key "item" and passes "addCalendarEvent"
 * to the Response base.
 */
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Responses
{
    public class AddCalendarEvent : Response
    {
        public AddCalendarEvent(Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Event item) : base("addCalendarEvent")
        {
            Item = item;
        }

        [JsonProperty("item")]
        public Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Event Item { get; set; }
    }





}
