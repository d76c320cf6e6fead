/*
 * A button variant with its own "buttonlabel" DOM type that also serializes the text shown on the
 * button.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType("buttonLabel", "Button + Label")]
public class ButtonLabel : Button
{
    private string? _ButtonText;
    public ButtonLabel(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        DomType = "buttonlabel";
    }
    /// <summary>
    /// Uses the field description, or the label when the description is empty. The result is cached
    /// on first read, so later changes to the description or label only show up through the setter.
    /// </summary>
    public string ButtonText
    {
        get
        {
            if (_ButtonText == null)
            {
                _ButtonText = Field.Description;
                if (_ButtonText.IsEmpty())
                    _ButtonText = Field.Label;
            }
            return _ButtonText;
        }
        set
        {
            _ButtonText = value;
        }
    }

    /// <summary>
    /// Replaces Button's serialization without calling it, so only ButtonText is written here.
    /// </summary>
    public override void OnSerializable(Serializable data)
    {
        data.ButtonText = ButtonText;
    }
}
