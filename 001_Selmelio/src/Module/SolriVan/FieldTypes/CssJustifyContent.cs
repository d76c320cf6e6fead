/*
 * A pick-from-existing search field over five justify-content keywords. Each keyword is both the
 * stored value and the displayed name.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType("css-justify-content", "CSS: Justify Content")]
public class CssJustifyContent : StringSearchField
    {
    public CssJustifyContent(DatastoreItem item, DatastoreField field) : base(item, field)
        {
        DoType = InputFieldTypes.PickFromExisting;
        }

	public override string[] GetItemsToSearch()
        => new [] { "center", "flex-start", "flex-end", "space-between", "space-around" };
    }
