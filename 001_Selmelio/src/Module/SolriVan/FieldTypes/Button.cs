/*
 * Registers the "button" field type, which renders with the "button" DOM type and writes the
 * field's options value into its serialized data.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType("button", "Button")]
public class Button : DatastoreItemField
{
    public Button(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        DomType = "button";
    }
    public override void OnSerializable(Serializable data)
    {
        data.OptionsValue = OptionsValue;
    }
}
