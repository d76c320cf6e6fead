/*
 * Response types for edits to tables and calendars: opening an item for editing, inserting or
 * removing a table row, removing a calendar event, and updating one field of an item. Each passes
 * its own fixed string to the Response base constructor and exposes its data under lower-case JSON
 * keys.
 */
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Responses
{


    public class Edit : Response
    {
        public Edit(string spid, int id) : base("edit")
        {
            Spid = spid;
            Id = id;
        }

        [JsonProperty("spid")]
        public string Spid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }

    public class InsertTableRow : Response
    {
        public InsertTableRow(string tab, string tr) : base("insertTableRow")
        {
            Tab = tab;
            TR = tr;
        }

        [JsonProperty("tab")]
        public string Tab { get; set; }

        [JsonProperty("tr")]
        public string TR { get; set; }
    }

    /// <summary>
    /// Identifies the event the same way Deleted and Edit identify an item: by spid plus integer
    /// id.
    /// </summary>
    public class RemoveCalendarEvent : Response
    {
        public RemoveCalendarEvent(string spid, int id) : base("removeCalendarEvent")
        {
            Spid = spid;
            Id = id;
        }

        [JsonProperty("spid")]
        public string Spid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }

    public class RemoveTableRow : Response
    {
        /// <summary>
        /// A row is removed by tab and integer id, whereas InsertTableRow carries the whole tr
        /// string.
        /// </summary>
        public RemoveTableRow(string tab, int id) : base("removeTableRow")
        {
            Tab = tab;
            Id = id;
        }

        [JsonProperty("tab")]
        public string Tab { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }

    public class Update : Response
    {
        /// <summary>
        /// Value is carried as a string whatever field it targets.
        /// </summary>
        public Update(string spid, int id, string field, string value) : base("update")
        {
            Spid = spid;
            Id = id;
            Field = field;
            Value = value;
        }

        [JsonProperty("spid")]
        public string Spid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
