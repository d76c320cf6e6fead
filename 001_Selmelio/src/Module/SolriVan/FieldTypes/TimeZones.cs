/*
 * Offers the host system's time zones as select options, keyed by zone id and labelled with the
 * zone's display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Pages3;
namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("timezones", "Time Zones")]
    public class TimeZones : DictionaryStringField
    {
        public TimeZones(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.Select;
        }
        public override IDictionary<string, string> GetValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Zones are added in order of their standard offset from UTC, which leaves daylight
            // saving out; the list depends on the operating system the site runs on.
            foreach (TimeZoneInfo t in TimeZoneInfo.GetSystemTimeZones().OrderBy(t => t.BaseUtcOffset))
            {
                values[t.Id] = t.DisplayName;
            }
            return values;
        }
    }
}
