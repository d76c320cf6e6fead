/*
 * Wraps a DatastoreItem as the base for CMS items, passing id, custom data, list orders and spid
 * through to it and creating a logger for the item's website on first use. Public properties that
 * can be turned into strings are collected into a string dictionary, which fills HTML templates
 * and also serves as the export columns. Export and Import walk the properties that hold
 * exportable child categories, so an item's stored data and its children travel as a nested
 * ExportedItem tree. OnRefresh invalidates the item's child category properties.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;
using Selmelio.Module.Search;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// With MemberSerialization.OptIn only members marked JsonProperty are serialized, which in
    /// this class is id.
    /// </summary>
    [JsonObject(ItemIsReference = true, ItemReferenceLoopHandling = ReferenceLoopHandling.Ignore, MemberSerialization = MemberSerialization.OptIn)]
    public abstract class OfItem: Selmelio.Database.Collections.OfItem, iOfItem, iItem
    {
        [JsonIgnore]
        public DatastoreItem DatastoreItem { get; }

        [JsonIgnore]
        public iWebsite WEBSITE => DatastoreItem.WEBSITE;

        public OfItem(DatastoreItem datastoreItem) : base(datastoreItem.Data)
        {
            DatastoreItem = datastoreItem;
            // The factory runs only when Logger is first read, so building an item does not touch
            // the website's service.
            _Logger = ApplicationExtensions.GetLazy(() => { return WEBSITE.SERVICE.GetLogger(this); });
        }

        [JsonProperty("id")]
        public override int Id
        {
            get
            {
                return DatastoreItem.Id;
            }
        }
        public override DatastoreItemCustomData CustomData
        {
            get
            {
                return DatastoreItem.CustomData;
            }
        }

        public override OfItemListOrders ListOrders
        {
            get
            {
                return DatastoreItem.ListOrders;
            }
        }
                
        public virtual string ToHtml(string template)
        {
            // ToDictionary is virtual, so an override changes which placeholders ToHtml can fill.
            return template.PopulatePlaceholders(ToDictionary());
        }

        [JsonIgnore]
        private readonly System.Lazy<ConsoleLogger> _Logger;

        [JsonIgnore]
        public virtual ConsoleLogger Logger { get { return _Logger.Value; } }

        public virtual Dictionary<string,string> ToDictionary()
        {
            // The "spid" entry is added first, and entries are set with the indexer, so a property
            // keyed "spid" would overwrite it.
            Dictionary <string, string> ret = new Dictionary<string, string> { { "spid", DatastoreItem.Spid } };
            Dictionary<string, PropertyInfo> properties = GetType().StringablePublicProperties();
            foreach (KeyValuePair<string, PropertyInfo> prop in properties)
            {
                // A getter or conversion that throws leaves an empty string for that key instead
                // of aborting the whole dictionary.
                try
                {
                    ret[prop.Key] = Converters.ToString(prop.Value.GetValue(this));
                }
                catch
                {
                    ret[prop.Key] = string.Empty;
                }
            }
            return ret;
        }

        /// <summary>
        /// Retrieves the exportable string properties
        /// </summary>
        [JsonIgnore]
        public virtual Dictionary<string, PropertyInfo> ExportableColumns
        {
            get
            {
                return GetType().StringablePublicProperties();
            }
        }

        /// <summary>
        /// Returns the datastore spid
        /// </summary>
        /// <returns></returns>
        public override string GetSpid()
        {
            // Returns the spid of the owning datastore, which differs from DatastoreItem.Spid used
            // by ToDictionary and Export.
            return DatastoreItem.Datastore.Spid;
        }

        /// <summary>
        /// Exposes the base record through iOfItem.
        /// </summary>
        Record iOfItem.Data => base.Data;

        /// <summary>
        /// Exports the item and its children
        /// </summary>
        /// <returns></returns>
        public ExportedItem Export()
        {
            ExportedItem ret = new ExportedItem
            {
                Spid = DatastoreItem.Spid,
                Data = Data.Data.Clone().RemoveId(),
                Children = new Dictionary<string, List<ExportedItem>>(),
            };
            var OfItemsExportables = GetType().OfItemsExportableProperties();
            foreach (KeyValuePair<string, PropertyInfo> prop in OfItemsExportables)
            {
                if (prop.Value.GetValue(this) is iOfItemsCategoryExportable category)
                {
                    // Children are keyed by the property's declared Name, and Import lower-cases
                    // these keys before looking them up.
                    ret.Children[prop.Value.Name] = category.Export();
                }
            }
            return ret;
        }

        /// <summary>
        /// Imports an item and its children
        /// </summary>
        /// <param name="data"></param>
        public void Import(ExportedItem data)
        {
            // Null or empty data skips Update, so an export that carries only children leaves the
            // stored fields as they are.
            if (data.Data != null && data.Data.Any())
            {
                DatastoreItem.Update(data.Data);
            }
            if (data.Children == null)
            {
                return;
            }

            Dictionary<string, PropertyInfo> properties = GetType().OfItemsExportableProperties();
            foreach (KeyValuePair<string, List<ExportedItem>> child in data.Children)
            {
                // The key is lower-cased first, so an exported "Images" looks up "images".
                // Children with no matching property, or whose value is null or not exportable,
                // are skipped without error.
                if (properties.TryGetValue(child.Key.ToLower(), out PropertyInfo? value) && value.GetValue(this) is iOfItemsCategoryExportable itemsCategoryImportable)
                {
                    itemsCategoryImportable.Import(child.Value);
                }
            }
        }

        public Selmelio.Module.Search.RelevanceScore Search(Selmelio.Module.Search.Term term)
        {
            // The score rests entirely on the phrases returned by GetSearchPhrases for this item.
            return term.GetRelevanceScore(GetSearchPhrases());
        }

        public override void OnRefresh()
        {
            Dictionary<string, PropertyInfo> ofItemProperties = GetType().OfItemsCategoryProperties();
            foreach (var prop in ofItemProperties.Values)
            {
                // Properties whose value is null or does not implement iOfItemsCategory are
                // skipped.
                if (prop.GetValue(this) is iOfItemsCategory ofEntityCategory)
                {
                    ofEntityCategory.Invalidate();
                }
            }
        }
    }
}
