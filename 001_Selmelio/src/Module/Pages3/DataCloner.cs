using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Copies the item a section shows into a new item of the same datastore, so a copied section
    /// can show its own copy of the content.
    /// </summary>
    public class DataCloner
    {
        public DataCloner(API api, DatastoreItem datastoreItem)
        {
            API = api;
            DatastoreItem = datastoreItem;
        }

        private API API { get; }

        public DatastoreItem DatastoreItem { get; }

        /// <summary>
        /// Creates the copy; every field but the id is copied.
        /// </summary>
        public bool Clone(out DatastoreItem clone, out string errorMessage)
        {
            var data = new Dictionary<string, string>(DatastoreItem.Data.Data);
            data.Remove("id");

            return DatastoreItem.Datastore.Items.Create(data, false, out clone, out errorMessage);
        }
    } // DataCloner
}
