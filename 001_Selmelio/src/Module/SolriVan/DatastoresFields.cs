/*
 * Holds every field record of every datastore in the "spids-fields" collection and hands out one
 * DatastoreFields view per datastore. The constructor removes duplicate rows from the calfields
 * table before anything else. The draft mode and draft value collections are created lazily on
 * first access. OnCreateOrUpdate applies the field models of a datastore definition by creating or
 * updating each named field through that datastore's view.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Selmelio.Module.SolriVan
{
    public class DatastoresFields : OfItems<DatastoreField, DatastoreField.Model>
    {
        public SolriVan API { get; }

        ConcurrentDictionary<int, DatastoreFields> DatastoreFields { get; } = new ConcurrentDictionary<int, DatastoreFields>();
        public DatastoresFields(SolriVan api)
            : base(api.WEBSITE, "spids-fields")
        {
            this.API = api;
            _DraftModes = Sitepages.CMS.ApplicationExtensions.GetLazy(WEBSITE, () => new DraftModes(this.WEBSITE));
            _DraftValues = Sitepages.CMS.ApplicationExtensions.GetLazy(WEBSITE, () => new DraftValues(this.WEBSITE));
            // Duplicates are removed each time this collection is constructed, before any field is
            // read through it.
            DeDupe();
        }

        public override DatastoreField CreateInstance(DatastoreItem datastoreItem)
        {
            return new DatastoreField(datastoreItem);
        }

        Lazy<DraftModes> _DraftModes { get; }
        public DraftModes DraftModes => _DraftModes.Value;
        Lazy<DraftValues> _DraftValues { get; }
        public DraftValues DraftValues => _DraftValues.Value;

        public void DeDupe(WebsiteRequest req)
        {
            int removed = DeDupe();
            // req may be null, in which case the count is still computed but not reported.
            req?.AddToastResponse($"Duplicate Fields Removed: {removed}");
        }

        private int DeDupe()
        {
            List<int> toRemove = new List<int>();
            List<string> keys = new List<string>();
            int total = 0;
            // A missing calfields table means there is nothing to clean, and 0 is returned.
            if (WEBSITE.DATABASE.Tables.Get("calfields") == null)
            {
                Logger.Important("WARNING: table is null during dedupefields()");
                return 0;
            }
            WEBSITE.DATABASE.Tables.Get("calfields")?.Select("", "id,spid,name", 0, row =>
            {
                int id = row.Get<int>("id");
                // Name and spid are lower-cased before the key is built, so duplicates are found
                // regardless of case. For rows (5, "News", "Title") and (9, "news", "title") in
                // that order, both give "news|title"; row 5 is kept and id 9 is removed.
                string name = row.Get<string>("name").ToLower();
                string spid = row.Get<string>("spid").ToLower();
                string dup = $"{spid}|{name}";
                if (!keys.Contains(dup))
                {
                    keys.Add(dup);
                }
                else
                {
                    toRemove.Add(id);
                }
                total++;
            });
            foreach (int id in toRemove)
            {
                // Each delete's error message is discarded, so the returned count is the number of
                // ids queued for removal, not the number of rows confirmed deleted.
                WEBSITE.DATABASE.Execute($"DELETE FROM calfields where id={id}", out string errorMessage);
            }
            return toRemove.Count;
        }

        internal void OnCreateOrUpdate(Datastore datastore, DatastoreModel data)
        {
            if (data.Fields == null)
            {
                return;
            }
            // Fields with empty names are skipped, and ToArray takes a snapshot of the list before
            // iterating.
            foreach (DatastoreField.Model field in data.Fields.ToArray().Where(f => !f.Name.IsEmpty()))
            {
                DatastoreFields datastoreFields = For(datastore);
                datastoreFields.CreateOrUpdate(field);
            }
        }


        /// <summary>
        /// Get DatastoreFields instance for datastore. Pass null Datastore may cause an exception.
        /// </summary>
        /// <param name="datastore"></param>
        /// <returns></returns>
        public DatastoreFields For(Datastore datastore)
        {
            // Views are cached by datastore Id, so repeated calls for the same datastore share one
            // DatastoreFields and its lookup caches. A null datastore throws on datastore.Id.
            if (DatastoreFields.TryGetValue(datastore.Id, out DatastoreFields result))
            {
                return result;
            }
            result = new DatastoreFields(API, datastore);
            DatastoreFields.TryAdd(datastore.Id, result);
            return result;
        }
    }
}
