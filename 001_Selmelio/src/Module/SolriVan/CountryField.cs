/*
 * A datastore field model preset to the country field type, using the given field name and label.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    public class CountryField : DatastoreField.Model
    {
        public CountryField(string fieldName, string label)
        {
            this.Name = fieldName;
            this.Label = label;
            this.FieldType = DatastoreField.Types.country;
        }
    }
}
