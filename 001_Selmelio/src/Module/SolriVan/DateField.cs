/*
 * A datastore field model preset to the date field type, using the given column name and label.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan
{
    public class DateField : DatastoreField.Model
    {
        public DateField(string columnName, string label)
        {
            this.Name = columnName;
            this.Label = label;
            this.FieldType = DatastoreField.Types.date;
        }
    }
}
