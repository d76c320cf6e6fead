/*
 * Serializable database-list entry holding a Name and an Id string.
 */
using Selmelio.Core;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.GetDatabaseList
{
    public class Database : iSerializable
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
