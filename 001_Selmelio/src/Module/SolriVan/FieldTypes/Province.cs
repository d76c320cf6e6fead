/*
 * State and province dropdown built from every entry in Provinces.All, labelled by name. Each key
 * has a trailing underscore stripped. TryAdd keeps the first entry when two keys collide after
 * stripping, e.g. "XX_" and "XX" both become "XX".
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("province", "Province/State Selector")]
    public class Province : DictionaryStringField
    {
        public Province(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.StringDropDown;
        }

        public override IDictionary<string, string> GetValues()
        {
            var map = new ConcurrentDictionary<string, string>();
            foreach (var pair in Provinces.All)
            {
                map.TryAdd(pair.Key.StripTrailing("_"), pair.Value.Name);
            }

            return map;
        }
    }
}
