/*
 * Registers a plain field type under the key "url", keeping every behavior of DatastoreItemField
 * unchanged.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("url", "Url Input Field")]
    public class Url : DatastoreItemField
    {
        public Url(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }
}
