/*
 * Gives one datastore its own view of the field records held by the shared DatastoresFields
 * collection, selecting those whose Spid matches the datastore. Two cached maps serve lookups: one
 * by field Id, built from the shared collection, and one by field name, built from the Id map. The
 * GetOrCreate overloads look a field up by name and create it through the shared collection when
 * it is missing. Create adds each new field to both maps at once, and ClearCache invalidates both
 * maps together.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Selmelio.Module.SolriVan
{
    public class DatastoreFields
    {
        SolriVan API { get; }
        Selmelio.Sitepages.CMS.iWebsite WEBSITE => API.WEBSITE;
        public Selmelio.Sitepages.CMS.Datastore Datastore { get; }
        DatastoresFields Master => API.Fields;
        object CreateOrUpdateLocker = new object();
        object GetOrCreateLocker = new object();
        public DatastoreFields(SolriVan api, Selmelio.Sitepages.CMS.Datastore datastore)
        {
            this.API = api;
            Datastore = datastore;
            _Lookup = new Cached<ConcurrentDictionary<int, DatastoreField>>(LookupGetter);
            _ByNameLookup = new Cached<ConcurrentDictionary<string, DatastoreField>>(ByNameLookupGetter);
        }
        IEnumerable<DatastoreField> AllGetter()
        {
            // Keeps only fields whose Spid equals this datastore's Spid, using ordinary
            // case-sensitive string equality.
            return Master.All.Values.Where(field => field.Spid == this.Datastore.Spid);
        }
        /// <summary>
        /// Reads the cached Id map, not the shared collection, so fields that reach the shared
        /// collection by other routes appear here only after the cache is rebuilt.
        /// </summary>
        public IEnumerable<DatastoreField> All => Lookup.Values;
        Cached<ConcurrentDictionary<int, DatastoreField>> _Lookup { get; }
        public ConcurrentDictionary<int, DatastoreField> Lookup => _Lookup.Value;
        ConcurrentDictionary<int, DatastoreField> LookupGetter()
        {
            ConcurrentDictionary<int, DatastoreField> result = new ConcurrentDictionary<int, DatastoreField>();
            foreach (DatastoreField field in AllGetter())
            {
                // TryAdd keeps the first field seen for an Id and ignores later ones.
                result.TryAdd(field.Id, field);
            }

            return result;
        }
        Cached<ConcurrentDictionary<string, DatastoreField>> _ByNameLookup { get; }
        public ConcurrentDictionary<string, DatastoreField> ByNameLookup => _ByNameLookup.Value;
        ConcurrentDictionary<string, DatastoreField> ByNameLookupGetter()
        {
            ConcurrentDictionary<string, DatastoreField> result = new ConcurrentDictionary<string, DatastoreField>();
            // Built from a snapshot of the Id map. The key is the field's Name exactly as stored,
            // compared case-sensitively, and the first field with a given name wins.
            foreach (DatastoreField field in Lookup.Values.ToArray())
            {
                result.TryAdd(field.Name, field);
            }

            return result;
        }

        public bool Get(string fieldName, out DatastoreField field)
        {
            // The name is lower-cased and trimmed before the lookup, so "  Body " searches for
            // "body". A field whose stored Name has capitals or surrounding spaces is never found
            // here, and a null name throws.
            return ByNameLookup.TryGetValue(fieldName.ToLower().Trim(), out field);
        }

        public bool Exists(string fieldName)
        {
            // Scans every field with IsSameAs instead of using the name map, so Get's lower-casing
            // and trimming are not applied here.
            return All.Any(field => field.Name.IsSameAs(fieldName));
        }

        public void Reload(string fieldName)
        {
            // Goes through GetOrCreate, so reloading an unknown name first creates a field for it.
            DatastoreField field = this.GetOrCreate(fieldName);
            field?.Reload();
        }
        string CleanName(string name)
        {
            return name.ToLower().Trim();
        }
        public virtual DatastoreField Create(DatastoreField.Model itemData)
        {
            // The Spid is overwritten so that the new field always belongs to this datastore,
            // whatever the model held.
            itemData.Spid = this.Datastore.Spid;
            DatastoreField result = Master.Create(itemData);
            // Both maps are updated directly, so the new field is found by Id and by name without
            // rebuilding the caches.
            this.Lookup.TryAdd(result.Id, result);
            this.ByNameLookup.TryAdd(result.Name, result);
            return result;
        }

        public DatastoreField CreateOrUpdate(DatastoreField.Model itemData)
        {
            DatastoreField field = GetOrCreate(itemData);
            // The model is applied through Master.Update after GetOrCreate returns, whether the
            // field was found or created.
            Master.Update(field, itemData);
            return field;
        }
        public DatastoreField GetOrCreate(DatastoreField.Model fieldData)
        {
            // The first check runs without the lock. The second check, inside the lock, stops two
            // callers that both missed from creating the same field twice, provided both come
            // through this lock.
            if (Get(fieldData.Name, out DatastoreField fieldLookup))
            {
                Master.Update(fieldLookup, fieldData);
                return fieldLookup;
            }

            lock (GetOrCreateLocker)
            {
                if (Get(fieldData.Name, out fieldLookup))
                {
                    Master.Update(fieldLookup, fieldData);
                    return fieldLookup;
                }

                return Create(fieldData);
            }
        }
        public DatastoreField GetOrCreate(string field)
        {
            if (Get(field, out DatastoreField fieldLookup))
            {
                return fieldLookup;
            }

            lock (GetOrCreateLocker)
            {
                if (Get(field, out fieldLookup))
                {
                    return fieldLookup;
                }

                // From here the name is lower-cased and trimmed, so the switch cases compare
                // against lower-case names. For example, "ImageUrl2" becomes "imageurl2" and gets
                // type "image" and label "Image".
                field = CleanName(field);
                DatastoreField.Model item = new DatastoreField.Model(this.Datastore, field)
                {
                    Label = field.Capitalize(),
                    Type = "text",
                };
                // Names not listed keep type "text" and the capitalised label set above.
                switch (field)
                {
                    case "active":
                        item.Type = "toggle";
                        item.Options = "Enabled,Disabled";
                        item.Label = "Status";
                        break;
                    case "dateadded":
                    case "startdate":
                    case "enddate":
                        item.Type = "datetime";
                        break;
                    case "password":
                        item.Type = "password";
                        break;
                    case "teaser":
                    case "description":
                        item.Type = "textarea-small";
                        break;
                    case "body":
                        item.Type = "html";
                        break;
                    case "imageurl1":
                    case "imageurl2":
                    case "imageurl3":
                    case "imageurl4":
                    case "imageurl":
                    case "thumburl":
                        item.Type = "image";
                        item.Label = "Image";
                        break;
                    case "email":
                        item.Type = "email";
                        item.Label = "Email Address";
                        break;
                    default:
                        item.Type = "text";
                        break;
                }

                // Calls the model overload while still holding GetOrCreateLocker. C# locks are
                // re-entrant for the same thread, so that overload's own lock on the same object
                // does not block.
                return GetOrCreate(item);
            }
        }

        /// <summary>
        /// Get or create field
        /// </summary>
        /// <param name="field"></param>
        /// <param name="friendlyLabel"></param>
        /// <param name="type"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public DatastoreField GetOrCreate(string field, string friendlyLabel, string type, string options)
        {
            // Unlike the overloads above, this one passes the name to the model as given, without
            // lower-casing or trimming, and a miss goes straight to Create without taking
            // GetOrCreateLocker.
            if (Get(field, out DatastoreField fieldLookup))
            {
                return fieldLookup;
            }

            return Create(new DatastoreField.Model(this.Datastore, field)
            {
                Label = friendlyLabel,
                Type = type,
                Options = options
            });
        }

        public string OnListChanged(string fieldList)
        {
            string result = string.Empty;
            // Entries are split on commas and empty ones are skipped, so "title,,body" finds or
            // creates two fields. The result is built from each field's stored Name rather than
            // from the input text.
            string[] fieldNames = fieldList.Split(',');
            foreach (string fieldName in fieldNames)
            {
                if (fieldName.IsEmpty())
                {
                    continue;
                }
                DatastoreField field = this.GetOrCreate(fieldName);
                result = result.AddToList(field.Name);
            }
            return result;
        }
        /// <summary>
        /// Generally used for management manager
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public DatastoreField CreateOrUpdateManagementField(string fieldName, string viewName)
        {
            DatastoreField field = this.GetOrCreate(fieldName);
            // When the field is already an app showing this view, it is returned unchanged;
            // otherwise its Type and Options value are set on the object itself.
            if (field.Type == "app" && field.Options.Value == viewName)
            {
                // No updates needed
                return field;
            }
            field.Type = "app";
            field.Options.Value = viewName;
            return field;
        }

        public void ClearCache()
        {
            _Lookup.Invalidate();
            _ByNameLookup.Invalidate();
        }
    }
}
