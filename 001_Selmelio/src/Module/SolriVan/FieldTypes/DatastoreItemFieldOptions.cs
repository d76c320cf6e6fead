/*
 * A text input for a field definition's options. Its label and helper text follow the field type
 * chosen on the same item.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType(TYPE, "Datastore Item Field Options")]
public class DatastoreItemFieldOptions : DatastoreItemField
{
    public const string TYPE = "datastore-item-field-options";

    public DatastoreItemFieldOptions(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        DomType = "text";
    }
    public override List<DatastoreItemFieldOption> OptionsGetter()
    {
        // Reads the type from the item being edited. "app" matches App.NAME and asks for the
        // plugin name, and "toggle" asks for comma-separated labels. Any other type keeps the
        // defaults, and the base options are returned in every case.
        switch (Item.Data.Get("fieldtype"))
        {
            case "app":
                Label = "App Plugin";
                HelperText = "Enter the app's plugin name here.";
                DomType = "text";
                break;
            case "toggle":
                Label = "Toggle Options";
                HelperText = "Example: Enabled,Disabled";
                DomType = "text";
                break;
        }
        return base.OptionsGetter();
    }
}
