/*
 * Describes the small tool buttons shown for a datastore field and converts them into a dictionary
 * form or a JSON-ready form. DatastoreFieldTools is keyed by tool type and starts with three
 * tools: history, field-property, and a label carrying the field's name; AddTool creates further
 * tools. Both output forms write a tool's Content under the key "action".
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
namespace Selmelio.Module.SolriVan
{
    public class DatastoreFieldTool : iDictable
    {
        public DatastoreFieldTool(string type, string icon, string content)
        {
            this.Icon = icon;
            this.Type = type;
            this.Content = content;
        }

        public string Icon { get; }
        public string Type { get; }
        public string Content { get; }

        public DICT ToDict()
        {
            DICT result = new DICT();
            result["type"] = Type;
            result["icon"] = Icon;
            // Content goes out under "action", the same key the JsonProperty on
            // Serializable.Content uses.
            result["action"] = Content;
            return result;
        }

        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Type = this.Type,
                Icon = this.Icon,
                Content = this.Content
            };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("icon")]
            public string Icon { get; set; }
            [JsonProperty("action")]
            public string Content { get; set; }
        }
    }

    public class DatastoreFieldTools : Dictionary<string, DatastoreFieldTool>
    {
        DatastoreField Field { get; }
        public DatastoreFieldTools(DatastoreField field)
        {
            this.Field = field;
            AddTool("history", "history", "");
            AddTool("field-property", "cog", "");
            // The label tool has an empty icon and takes the field's Name as its content, read
            // once at construction.
            AddTool("label", "", field.Name);
        }
        public DatastoreFieldTool AddTool(string type, string icon, string action)
        {
            DatastoreFieldTool result = new DatastoreFieldTool(type, icon, action);
            // Dictionary.Add throws ArgumentException when the type is already a key, so each tool
            // type can be added only once; calling AddTool("history", ...) after construction
            // fails.
            this.Add(type, result);
            return result;
        }
        public DICT ToDict()
        {
            DICT result = new DICT();
            foreach (var value in this.Values)
            {
                result.Push(value.ToDict());
            }
            return result;
        }
        public DatastoreFieldTool.Serializable[] ToSerializable()
        {
            // Projects each tool through ToSerializable into a new array; an empty collection
            // gives an empty array.
            return this.Values
                .Select(t => t.ToSerializable())
                .ToArray();
        }
    }
}
