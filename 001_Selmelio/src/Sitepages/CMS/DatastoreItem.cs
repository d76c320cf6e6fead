/*
 * Represents one record inside a content store, reading fields from the record and writing changes
 * back through it. Every write goes through an Update overload that ends in
 * Datastore.OnItemUpdate, so models watching the store hear of each change. List orders and custom
 * data are built lazily from the same record on first use, and Merge applies incoming values to
 * the record and to custom data already loaded.
 */
using Selmelio.Database;
using Selmelio.Database.Collections;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS;

[JsonObject(MemberSerialization = MemberSerialization.OptIn, ItemIsReference = true, ItemReferenceLoopHandling = ReferenceLoopHandling.Ignore)]
public class DatastoreItem
{
    public static readonly Views.ModelViews.ItemConfiguration<DatastoreItem> ModelViewConfiguration = new Views.ModelViews.ItemConfiguration<DatastoreItem>(d => d.Id, d => d.Spid, d => d.Name);

    public iWebsite WEBSITE
    {
        get
        {
            return Datastore.WEBSITE;
        }
    }

    public Datastore Datastore { get; }

    public int Id { get; }

    public Record Data { get; }

    public DatastoreItem(Datastore datastore, int id, Record data)
    {
        this.Datastore = datastore;

        this.Id = id;

        this.Data = data;

        // Both helpers wrap the same record and are created only on first access.
        _ListOrders = ApplicationExtensions.GetLazy(() => new OfItemListOrders(data));

        _CustomData = ApplicationExtensions.GetLazy(() => new DatastoreItemCustomData(data));
    }

    public string Name
    {
        get
        {
            return Data.Get("name");
        }
    }

    public virtual bool IsEnabled
    {
        get
        {
            // Label stores and stores without an active field treat every item as enabled, and the
            // setter ignores writes for them.
            if (Datastore.IsLabel | Datastore.ActiveField.IsEmpty())
            {
                return true;
            }

            return Data.Get<bool>(Datastore.ActiveField);
        }
        set
        {
            if (Datastore.IsLabel | Datastore.ActiveField.IsEmpty())
            {
                return;
            }

            Update(Datastore.ActiveField, value);
        }
    }

    private Lazy<OfItemListOrders> _ListOrders { get; }

    public OfItemListOrders ListOrders
    {
        get
        {
            return _ListOrders.Value;
        }
    }

    private Lazy<DatastoreItemCustomData> _CustomData { get; }

    public DatastoreItemCustomData CustomData
    {
        get
        {
            return _CustomData.Value;
        }
    }

    public string Spid
    {
        get
        {
            return Datastore.Spid;
        }
    }

    public void Update(Dictionary<string, string> dict)
    {
        Data.Update(dict, out _);

        // The store is notified after the record is written, so models that react to the id see
        // the new values.
        Datastore.OnItemUpdate(this);
    }

    public void Update(string databaseColumn, string value)
    {
        Data.Update(databaseColumn, value);

        Datastore.OnItemUpdate(this);
    }

    public void Update(string databaseColumn, int value)
    {
        Update(databaseColumn, value.ToString());
    }

    public void Update(string databaseColumn, double value)
    {
        Update(databaseColumn, value.ToString());
    }

    public void Update(string databaseColumn, long value)
    {
        Update(databaseColumn, value.ToString());
    }

    public void Update(string databaseColumn, bool value)
    {
        // A bool is written as its integer form, for example true becomes the integer form of true
        // turned into a string.
        Update(databaseColumn, value.ToInteger().ToString());
    }

    public void Update(string databaseColumn, DateTime value)
    {
        Update(databaseColumn, value.ToString());
    }

    public void Update(string databaseColumn, DateTimeOffset value)
    {
        Update(databaseColumn, value.ToString());
    }

    internal void Merge(Dictionary<string, string> values)
    {
        Data.Merge(values);

        // Custom data that has not been loaded yet will be read from the record when first used,
        // so only an already loaded cache needs patching.
        if (!_CustomData.IsValueCreated)
        {
            return;
        }

        if (values.TryGetValue(DatastoreItemCustomData.Key, out var value))
        {
            CustomData.Merge(value);
        }
    }
}
