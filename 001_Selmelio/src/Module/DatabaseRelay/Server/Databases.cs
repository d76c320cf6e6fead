using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.DatabaseRelay.Server
{
    /// <summary>
    /// The databases this website offers through the relay, one datastore item each.
    /// </summary>
    public class Databases : OfItems<Database, Database.Model>
    {
        public Databases(API api) : base(api.WEBSITE, Server.Database.Spid) { }

        public override Database CreateInstance(DatastoreItem datastoreItem) => new Database(datastoreItem);
    } // Databases
}
