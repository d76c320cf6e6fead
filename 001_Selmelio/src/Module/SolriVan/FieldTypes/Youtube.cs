/*
 * Registers a plain field type under the key "youtube", with no behavior beyond what
 * DatastoreItemField provides.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("youtube", "Youtube Video Url Field")]
    public class Youtube : DatastoreItemField
    {
        public Youtube(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }
}
