/*
 * Rating dropdown that offers eleven string values from 0 to 5 in half steps as search items for
 * the inherited search field; the values are not converted to numbers here.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("rating", "Selector (Rating 0-5)")]
    public class Rating : StringSearchField
    {
        public Rating(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.StringDropDown;
        }

        public override string[] GetItemsToSearch()
        {
            return new[]
            {
                "0",
                "0.5",
                "1",
                "1.5",
                "2",
                "2.5",
                "3",
                "3.5",
                "4",
                "4.5",
                "5"
            };
        }
    }
}
