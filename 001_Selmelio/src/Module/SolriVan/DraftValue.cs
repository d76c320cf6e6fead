/*
 * Stores the draft text of one field of one datastore item as items of the
 * "datastore-field-draft-values" datastore, keyed by spid, item id and field name. The text is
 * kept under "body" and the creation time under "dateadded". DraftValues.Find returns the matching
 * record or creates one with no body written, leaving callers to set Value afterwards.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Selmelio.Module.SolriVan
{
    public class DraftValue : OfItem
    {
        public const string Spid_ = "datastore-field-draft-values";

        public DraftValue(DatastoreItem item) : base(item)
        {
        }

        public string Spid => Data.Get("spid");

        /// <summary>
        /// Lower-cased on read, so Find matches only when its field argument is already lower case.
        /// </summary>
        public string Field => Data.Get("field").ToLowerInvariant();

        public int ItemId => Data.Get<int>("linkid");

        public string Value
        {
            get
            {
                return Data.Get("body");
            }
            set
            {
                this.DatastoreItem.Update("body", value);
            }
        }

        public DateTime Date => Data.Get<DateTime>("dateadded");
    }

    public class DraftValues : OfItems<DraftValue>
    {
        public DraftValues(iWebsite website) : base(website, DraftValue.Spid_)
        {
            // Logging is turned off for this datastore when the collection is built.
            this.Datastore.IsLoggingDisabled = true;
        }

        public override DraftValue CreateInstance(Sitepages.CMS.DatastoreItem datastoreItem)
        {
            return new DraftValue(datastoreItem);
        }

        public DraftValue Find(string spid, int itemId, string field)
        {
            // Scans all records one by one with a case-sensitive spid comparison; the first match
            // wins if several exist.
            DraftValue result = this.All.Values
                .FirstOrDefault(dm => dm.Spid == spid && dm.ItemId == itemId && dm.Field == field);
            if(result != null)
            {
                return result;
            }

            var item = new System.Collections.Generic.Dictionary<string, string>();
            item["spid"] = spid;
            item["linkid"] = itemId.ToString();
            item["field"] = field;
            item["dateadded"] = DateTime.Now.ToString(); // Yes, no need for formatting.
            return Create(item);
        }
    }
}
