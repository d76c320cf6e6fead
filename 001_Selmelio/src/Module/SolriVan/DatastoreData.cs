using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// The stored row of one datastore (of the "spids" datastore), as an item of the Users
    /// Manager.
    /// </summary>
    public class DatastoreData : OfItem
    {
        public DatastoreData(DatastoreItem item) : base(item) { }

        public class Model : OfItemData<DatastoreData>
        {
            [JsonProperty("name")]
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// The stored rows of the datastores.
    /// </summary>
    public class DatastoreDatas : OfItems<DatastoreData, DatastoreData.Model>
    {
        public DatastoreDatas(SolriVan api) : base(api.WEBSITE, Datastores.Spid)
        {
        }

        public override DatastoreData CreateInstance(DatastoreItem datastoreItem) => new DatastoreData(datastoreItem);
    }
}
