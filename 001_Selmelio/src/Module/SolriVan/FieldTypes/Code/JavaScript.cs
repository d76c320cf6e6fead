/*
 * Registers the JavaScript code field type, a Code field whose editor mode is text/javascript,
 * with a ToModel helper that builds its field definition by NAME.
 */
using System;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: JavaScript")]
    public class JavaScript : Code
    {
        public const string NAME = "code-javascript";

        public JavaScript(DatastoreItem item, DatastoreField field) : base(item, field, "text/javascript") { }

        public static DatastoreField.Model ToModel(string name, string label = "Javascript Code", string description = null)
        {
            return new DatastoreField.Model()
            {
                Name = name,
                Label = label,
                Type = NAME,
                Description = description,
            };
        }
    }

    
}
