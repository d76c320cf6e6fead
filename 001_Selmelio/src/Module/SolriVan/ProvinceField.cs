/*
 * A datastore field model preset to the province field type, using the given field name and label.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    public class ProvinceField : DatastoreField.Model
    {
        public ProvinceField(string fieldName, string label)
        {
            this.Name = fieldName;
            this.Label = label;
            this.FieldType = DatastoreField.Types.province;
        }
    }
}
