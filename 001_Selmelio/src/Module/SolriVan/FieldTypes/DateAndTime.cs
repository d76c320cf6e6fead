/*
 * Date-and-time picker field. On update it converts whatever the editor sent to a DateTime and
 * back into database format before the base update runs. On serialization it shows that value in
 * input format, or an empty string for an empty value or a never-date.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("datetime", "Date & Time Picker")]
    public class DateAndTime : DatastoreItemField
    {
        public DateAndTime(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DomType = "datetime";
            DoType = InputFieldTypes.DateTime;
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            // Normalizes the request before base.Update so the base receives the converted
            // FinalValue rather than the raw editor text.
            request.FinalValue = Converters.ToDateTime(request.RequestedValue).ToDatabaseDateTime();

            return base.Update(request, out errorMessage);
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
                data.Value =
                    dateTime.IsNever()
                    ? string.Empty
                    : dateTime.ToInputFormat();
            }
        }
    }
}
