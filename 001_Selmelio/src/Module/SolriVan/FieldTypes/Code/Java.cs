/*
 * Registers the Java code field type, a Code field whose editor mode is text/x-java, with a
 * ToModel helper that builds its field definition by NAME.
 */
using System;
using Selmelio.Sitepages.CMS;
namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: Java")]
    public class Java : Code
    {
        public const string NAME = "code-java";

        public Java(DatastoreItem item, DatastoreField field) : base(item, field, "text/x-java") { }

        public static DatastoreField.Model ToModel(string name, string label = "Java Code", string description = null)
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
