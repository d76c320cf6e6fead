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

        /// <summary>
        /// The website database it offers, named by the key of that website database
        /// ("databasekey"); an empty or unknown key is the website's own database, as for a
        /// datastore.
        /// </summary>
        public Selmelio.Database.Database Source =>
            WEBSITE.Databases.Get(Data.Get("databasekey"), out var database) ? database.Database : WEBSITE.DATABASE;

        public class Model : OfItemData<Database>
        {
            [JsonProperty("name")]
            public string Name { get; set; }
        }
    } // Database
}
