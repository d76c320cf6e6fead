/*
 * A search field of CSS font-weight keywords and numeric weights. It replaces any helper text with
 * a note, and unlike the sibling CSS fields it leaves DoType as the base set it.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType(TYPE, "CSS: Font Weight")]
public class CssFontWeight : StringSearchField
{
    public const string TYPE = "css-font-weight";
    public CssFontWeight(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        HelperText = "NOTE: Not all weights may be available. It depends on which font is applied.";
    }

    public override string[] GetItemsToSearch()
        => new[] { "normal", "bold", "100", "200", "300", "400", "500", "600", "700", "800", "900" };
}
