/*
 * Records whether one field of one datastore item is in draft mode. Each record is an item of the
 * "datastore-field-draft-modes" datastore, keyed by datastore spid, item id and field name.
 * DraftModes.Find returns the matching record or creates one that starts inactive, so callers
 * always get a record back. The Model class gives the JSON shape of a record, using the same keys
 * the DraftMode properties read.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Datastore = Selmelio.Sitepages.CMS.Datastore;
using DatastoreItem = Selmelio.Sitepages.CMS.DatastoreItem;
using Newtonsoft.Json;
using System.Linq;
namespace Selmelio.Module.SolriVan
{
    public class DraftMode : OfItem
    {
        public class Model : OfItemData<DraftMode>
        {
            [JsonProperty("spid")]
            public string Spid { get; set; }

            [JsonProperty("field")]
            public string Field { get; set; }

            [JsonProperty("linkid")]
            public int? ItemId { get; set; }

            [JsonProperty("active")]
            public bool? IsInDraftMode { get; set; } = false;
        }

        public const string Spid_ = "datastore-field-draft-modes";
        public DraftMode(DatastoreItem item) : base(item)
        {
        }

        public bool IsInDraftMode
        {
            get
            {
                return Data.Get<bool>("active");
            }
            set
            {
                // The setter writes straight to the stored item through Update, converting the
                // bool with ToInteger.
                this.DatastoreItem.Update("active", value.ToInteger());
            }
        }

        public string Spid => Data.Get("spid");

        /// <summary>
        /// Lower-cased on every read, so Find matches only when its field argument is already lower
        /// case; "Body" never matches, and each such call creates a new record.
        /// </summary>
        public string Field => Data.Get("field").ToLowerInvariant();

        public int ItemId => Data.Get<int>("linkid");
    }

    public class DraftModes : OfItems<DraftMode, DraftMode.Model>
    {
        public DraftModes(iWebsite website) : base(website, DraftMode.Spid_)
        {
            // Logging is turned off for this datastore when the collection is built.
            this.Datastore.IsLoggingDisabled = true;
        }

        public override DraftMode CreateInstance(Sitepages.CMS.DatastoreItem datastoreItem)
        {
            return new DraftMode(datastoreItem);
        }

        public DraftMode Find(string spid, int itemId, string field)
        {
            // Scans all records one by one; spid is compared case-sensitively and the first match
            // wins.
            DraftMode result = this.All.Values
                .FirstOrDefault(dm => dm.Spid == spid && dm.ItemId == itemId && dm.Field == field);
            if (result != null)
            {
                return result;
            }

            var item = new System.Collections.Generic.Dictionary<string, string>();
            // Make sure it has this
            item["active"] = "0";
            item["spid"] = spid;
            item["linkid"] = itemId.ToString();
            item["field"] = field;
            result = Create(item);
            result.IsInDraftMode = false;
            return result;
        }
    }
}
