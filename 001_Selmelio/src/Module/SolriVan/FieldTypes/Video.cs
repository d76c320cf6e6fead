/*
 * Registers a plain field type under the key "video", keeping every DatastoreItemField behavior
 * unchanged.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("video", "Video Attacher")]
    public class Video : DatastoreItemField
    {
        public Video(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }
}
