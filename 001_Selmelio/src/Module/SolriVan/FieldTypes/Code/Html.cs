/*
 * Registers the HTML code field type, a Code field whose editor mode is text/html, with a ToModel
 * helper that builds its field definition by NAME.
 */
using System;
using Selmelio.Sitepages.CMS;
namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "Code: Html")]
    public class Html : Code
    {
        public const string NAME = "code-html";

        public Html(DatastoreItem item, DatastoreField field) : base(item, field, "text/html") { }

        public static DatastoreField.Model ToModel(string name, string label = "Html Code", string description = null)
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
