/*
 * Registers the XML code field type, a Code field whose editor mode is text/xml, with a ToModel
 * helper that builds its field definition by NAME.
 */
using System;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: Xml")]
    public class Xml : Code
    {
        public const string NAME = "code-xml";

        public Xml(DatastoreItem item, DatastoreField field) : base(item, field, "text/xml") { }

        public static DatastoreField.Model ToModel(string name, string label = "XML Code", string description = null)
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
