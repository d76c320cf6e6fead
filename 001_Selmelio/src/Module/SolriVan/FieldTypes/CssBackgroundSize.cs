/*
 * A pick-from-existing search field offering the background-size keywords "cover" and "contain".
 * Each keyword is both its stored value and its label.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("css-background-size", "CSS: Background Size")]
    public class CssBackgroundSize : StringSearchField
    {
        public CssBackgroundSize(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DoType = InputFieldTypes.PickFromExisting;
        }
        public override string[] GetItemsToSearch()
            => new[] { "cover", "contain" };
    }
}
