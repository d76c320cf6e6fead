/*
 * Date picker field that renders as a date input. When serialized for the client it converts the
 * stored value to input format, sending an empty string when the value is empty or converts to a
 * date for which IsNever is true.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("date", "Date Picker")]
    public class Date : DatastoreItemField
    {
        public Date(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DomType = "date";
            DoType = InputFieldTypes.Date;
        }

        public override void OnSerializable(Serializable data)
        {
            if (this.Value.IsEmpty())
            {
                data.Value = string.Empty;
            }
            else
            {
                var dateTime = this.Value.ToDateTime();
                // A never-date is blanked so the picker shows no date instead of that value.
                data.Value =
                    dateTime.IsNever()
                    ? string.Empty
                    : dateTime.ToInputFormat();
            }
        }
    }
}
