/*
 * Item collection for label stores that holds one synthetic item with id -1 instead of reading
 * records. Every lookup succeeds and builds a fresh label item for the requested id with an empty
 * record.
 */
using System.Collections.Concurrent;
using Selmelio.Database;

namespace Selmelio.Sitepages.CMS;

public class DatastoreLabelItems : DatastoreItemsWithCaching
{
    public DatastoreLabelItems(Datastore datastore) : base(datastore)
    {

    }

    public override DatastoreItem CreateInstance(Record record)
    {
        // The record is ignored; the result is always a new label item with id -1 and an empty
        // record.
        return new DatastoreItemLabel(this.Datastore, -1);
    }

    internal override ConcurrentDictionary<int, DatastoreItem> AllGetter()
    {
        ConcurrentDictionary<int, DatastoreItem> dict = new ConcurrentDictionary<int, DatastoreItem>();

        Dictionary<string, string> values = new Dictionary<string, string>
        {
            { "id", "-1" },
            { "name", this.Datastore.Label },
        };

        dict.TryAdd(-1, CreateInstance(new Database.BasicRecord(-1, values)));

        return dict;
    }

    public override bool Get(int id, out DatastoreItem datastoreItem)
    {
        // Any id is accepted, and each call returns a new instance rather than a cached one.
        datastoreItem = new DatastoreItemLabel(Datastore, id);

        return true;
    }
}

public class DatastoreItemLabel : DatastoreItem
{
    public DatastoreItemLabel(Datastore datastore, int id) : base(datastore, id, new Database.BasicRecord(id, new Dictionary<string, string>()))
    {

    }
}
