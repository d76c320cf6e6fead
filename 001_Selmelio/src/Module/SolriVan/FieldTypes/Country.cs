/*
 * A pick-from-existing country selector. Its options map each key in Countries.All to that
 * country's Name, and it can be searched by either one.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using System.Collections.Concurrent;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "Country")]
    public class Country : DictionaryStringField
    {
        public const string TYPE = "country";
        public Country(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DoType = InputFieldTypes.PickFromExisting;
        }
        public override IDictionary<string, string> GetValues()
        {
            // Unlike Dictionary.Add, TryAdd keeps the first name for a repeated key instead of
            // throwing.
            var options = new ConcurrentDictionary<string, string>();
            foreach (var i in Countries.All)
            {
                options.TryAdd(i.Key, i.Value.Name);
            }
            return options;
        }

    }
}
