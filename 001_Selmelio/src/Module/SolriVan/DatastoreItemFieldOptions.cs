/*
 * Holds the selectable options of one item field as value and label pairs. Each pair serializes as
 * "value" and "name", without its selected flag.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan
{
    public class DatastoreItemFieldOption : iSerializable
    {
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Label { get; set; } = string.Empty;
        public DatastoreItemFieldOption()
        {

        }
        public DatastoreItemFieldOption(string value, string label)
        {
            this.Value = value;
            this.Label = label;
        }
        [JsonIgnore]
        public bool IsSelected { get; set; }
    }
    public class DatastoreItemFieldOptions
    {
        private DatastoreItemField Field { get; }
        public List<DatastoreItemFieldOption> All { get; } = new List<DatastoreItemFieldOption>();
        public DatastoreItemFieldOptions(DatastoreItemField field)
        {
            this.Field = field;
        }
        public void Clear()
        {
            this.All.Clear();
        }
        /// <summary>
        /// When the field's ShowId option is on, the value is appended to the label, so "Canada"
        /// with value "CA" becomes "Canada (CA)".
        /// </summary>
        public void Add(string value, string label)
        {
            if (this.Field.Field.Options.ShowId)
            {
                label = label + " (" + value + ")";
            }
            this.All.Add(new DatastoreItemFieldOption(value, label));
        }
        /// <summary>
        /// Uses the same string for both parts, so with ShowId on, "Red" is shown as "Red (Red)".
        /// </summary>
        public void Add(string valueAndLabel)
        {
            this.Add(valueAndLabel, valueAndLabel);
        }
    }
}
