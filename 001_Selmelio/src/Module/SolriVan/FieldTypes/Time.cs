/*
 * Time picker that reuses the date-time input, plus a dropdown of time units from TimeUnits.All.
 * TimeUnitField provides the unit list in two ways: AddOptions fills the inherited Options
 * collection, and GetValues returns a new dictionary. Both are keyed by each unit's value as a
 * string and labelled by its name.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

using System.Collections.Generic;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("time", "Time Picker")]
    public class Time : DatastoreItemField
    {
        public Time(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            // No DomType is set, unlike Date and DateAndTime, so the base's default applies.
            this.DoType = InputFieldTypes.DateTime;
        }
    }

    [FieldType("time-unit", "Selector (Time Units)")]
    public class TimeUnitField : DictionaryStringField
    {
        public TimeUnitField(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.StringDropDown;
        }

        public override void AddOptions()
        {
            foreach (var item in TimeUnits.All.ToArray())
            {
                this.Options.Add(item.Value.ToString(), item.Name);
            }
        }

        public override IDictionary<string, string> GetValues()
        {
            var dic = new Dictionary<string, string>();

            foreach (var item in TimeUnits.All.ToArray())
            {
                // Indexer assignment, so if two units share a value key, the later unit's name
                // replaces the earlier one.
                dic[item.Value.ToString()] = item.Name;
            }

            return dic;
        }
    }
}
