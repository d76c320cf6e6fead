using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.DatabaseRelay.Server
{
    /// <summary>
    /// A database of this website that relay clients may read and write, known by its name.
    /// </summary>
    public class Database : OfItem
    {
        public const string Spid = "databaserelay-databases";

        public Database(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public class Model : OfItemData<Database>
        {
            [JsonProperty("name")]
            public string Name { get; set; }
        }
    } // Database
}
