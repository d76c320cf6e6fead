/*
 * Registers the JSON code field type, a Code field whose editor mode is application/json. Nothing
 * here parses or checks the JSON; decoding and saving follow Code.
 */
using System;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: Json")]
    public class Json : Code
    {
        public const string NAME = "code-json";

        public Json(DatastoreItem item, DatastoreField field) : base(item, field, "application/json") { }

        public static DatastoreField.Model ToModel(string name, string label = "Json Code", string description = null)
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
