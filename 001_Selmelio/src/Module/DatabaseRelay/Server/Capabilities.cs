using Selmelio.Module.APIServer;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.DatabaseRelay.Server.Capabilities
{
    /// <summary>
    /// Capability that lets a key list the databases this website offers to the relay.
    /// </summary>
    public class GetDatabaseList : Capability
    {
        public GetDatabaseList(iWebsite website) : base(website) { }
        public override string Description() => "Database Relay: Lists the offered databases";
    }

    /// <summary>
    /// Capability that lets a key read the rows of a table of an offered database.
    /// </summary>
    public class ReadTables : Capability
    {
        public ReadTables(iWebsite website) : base(website) { }
        public override string Description() => "Database Relay: Reads tables";
    }

    /// <summary>
    /// Capability that lets a key insert and update rows of a table of an offered database.
    /// </summary>
    public class UpsertRecords : Capability
    {
        public UpsertRecords(iWebsite website) : base(website) { }
        public override string Description() => "Database Relay: Inserts and updates rows";
    }
}
