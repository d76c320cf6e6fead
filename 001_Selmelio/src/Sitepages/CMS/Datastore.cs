/*
 * Wraps one settings record of a website into a content store, exposing its fields with
 * lowercasing and defaults applied on read. The store's database and item collection are built
 * lazily through Cached wrappers, and are invalidated when the database key or the item mode
 * changes so the next read rebuilds them. The item collection calls back into OnItemUpdate, which
 * fans each change out to the registered models. Parent and child stores are linked by name
 * through the website's Datastores registry, with the child list kept as a comma-separated field.
 */
using Selmelio.Database;
using System.Collections.Concurrent;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS;

[Datastore("default")]
public class Datastore
{
    public bool IsCachingEnabled { get; set; }

    public iWebsite WEBSITE { get; }

    public Record Data { get; }

    private Datastores Datastores
    {
        get
        {
            return this.WEBSITE.Datastores;
        }
    }

    /// <summary>
    /// Models register here to be told the id of each changed item; a concurrent bag lets
    /// registration and notification run on different threads.
    /// </summary>
    internal ConcurrentBag<iOfItems> Models { get; } = new ConcurrentBag<iOfItems>();

    public Datastore(iWebsite website, Record record)
    {
      WEBSITE = website;

      Data = record;

      // Both Cached wrappers only hold getters here, so the record is not read until Database or
      // Items is first used.
      _Database = new Cached<Database.Database>(DatabaseGetter);

      _Items = new Cached<DatastoreItems>(ItemsGetter);
    }

    internal void OnItemUpdate(DatastoreItem datastoreItem)
    {
        // Iterating a ToArray snapshot keeps the loop stable if a model is added while
        // notifications are going out.
        foreach (iOfItems model in Models.ToArray())
        {
            model.OnUpdate(datastoreItem.Id);
        }
    }

    public int Id
    {
        get
        {
            return Data.Id;
        }
    }

    public string Name
    {
        get
        {
            return Data.Get("name").ToLower().Trim();
        }
    }

    public string Spid
    {
        get
        {
            return Name;
        }
    }

    private const string ParentFieldKey = "parentfield";

    private const string ParentSpidKey = "parentspid";

    private const string PagesTable = "sitepages";

    public string Table
    {
        get
        {
            // When spidtable is blank, the table name falls back to the store name passed through
            // Strip("-") and lowercased.
            return Data.Get("spidtable").Trim().ToLowerInvariant().OrDefault(() => Name.Strip("-").ToLower());
        }
    }

    public string ActiveField
    {
        get
        {
            return Data.Get("activefield").ToLower();
        }
    }

    public string DatabaseKey
    {
        get
        {
            return Data.Get("databasekey");
        }
        // A changed key drops the cached database, and the items when the key moves the store to
        // another database, so the next read targets it; items already handed out stay current
        // when the database is the same (a new store given the default database's key).
        set
        {
            if (value != Data.Get("databasekey"))
            {
                // The current database is read before the key changes so the check after
                // invalidation can tell whether the store actually moved.
                var database = Database;

                Data.Update("databasekey", value);

                _Database.Invalidate();

                if (Database != database) _Items.Invalidate();
            }
        }
    }

    public bool IsLoggingDisabled
    {
        get
        {
            return Data.Get<bool>("isloggingdisabled");
        }

        set
        {
            // The flag is stored as the integer form of the bool, turned into a string.
            Update("isloggingdisabled", value.ToInteger().ToString());
        }
    }

    public string Icon
    {
        get
        {
            return Data.Get("faicon").OrDefault("cog");
        }
        set
        {
            Data.Update("faicon", value);
        }
    }

    public string PageIDField
    {
        get
        {
            return Data.Get("pidfield").ToLower();
        }
    }

    public string Color
    {
        get
        {
            // A blank color field is filled once through ColorGetter and saved, so later reads
            // return that same color instead of a new random one.
            return Data.Get("color").OrDefault(ColorGetter);
        }
        private set
        {
            Data.Update("color", value);
        }
    }

    private string ColorGetter()
    {
        string data = Colors.Random();

        Update("color", data);

        return data;
    }

    public void SetColor(Color color)
    {
        // The color is saved by its lowercased name, as returned by Colors.ToName.
        this.Color = Colors.ToName(color).ToLower();
    }

    public string Label
    {
        get
        {
            return Data.Get("label");
        }
        set
        {
            Data.Update("label", value);
        }
    }

    private Cached<DatastoreItems> _Items { get; }

    public DatastoreItems Items
    {
        get
        {
            return _Items.Value;
        }
    }

    private Cached<Database.Database> _Database { get; }

    public Database.Database Database
    {
        get
        {
            return _Database.Value;
        }
    }

    private Database.Database DatabaseGetter()
    {
        // A blank key, or a key not found among the website's databases, both fall back to the
        // website's default database.
        if (DatabaseKey.IsEmpty())
        {
            return WEBSITE.DATABASE;
        }

        if (WEBSITE.Databases.Get(DatabaseKey, out WebsiteDatabase websiteDatabase))
        {
            return websiteDatabase.Database;
        }

        return WEBSITE.DATABASE;
    }

    public virtual DatastoreItems ItemsGetter()
    {
        // Stores flagged as database items get a non-caching collection; all others get the
        // caching one.
        if (IsDbItems)
        {
            return new DatastoreItemsWithoutCaching(this);
        }

        return new DatastoreItemsWithCaching(this);
    }

    public bool Update(Dictionary<string, string> dict, out string errorMessage)
    {
        return Data.Update(dict, out errorMessage);
    }

    public void Update(string field, string value)
    {
        Data.Update(field, value);
    }

    public void Refresh()
    {
        Data.Refresh();
    }

    private string ChildSpids
    {
        get
        {
            return Data.Get("childspid").ToLower();
        }
    }

    public Datastore[] GetChildren()
    {
        // Names that do not match a registered store are dropped, so the result can hold fewer
        // entries than childspid lists.
        return GetChildDatastoreNames().Select(n => Datastores.Get(n)).Where(d => d != null).ToArray();
    }

    public string[] GetChildDatastoreNames()
    {
        // Empty entries are removed, so "a,,b" gives ["a", "b"] and a blank field gives an empty
        // array.
        return ChildSpids.Split(',').Where(s => !s.IsEmpty()).ToArray();
    }

    public virtual bool IsLabel
    {
        get
        {
            return Spid.EndsWith("-label");
        }
    }

    public bool GetParent(out Datastore parent)
    {
        // With no parent name the registry is not consulted and the out value is null.
        if (ParentDatastoreName.IsEmpty())
        {
            parent = null;
            return false;
        }

        return Datastores.Get(ParentDatastoreName, out parent);
    }

    public string ParentDatastoreName
    {
        get
        {
            return Data.Get(ParentSpidKey).ToLower();
        }
    }

    public string ParentField
    {
        get
        {
            return Data.Get(ParentFieldKey).ToLower();
        }
    }

    public bool IsPublishable
    {
        get
        {
            // Each check returns false at the first failure: the pages table, a blank table,
            // publishing turned off, or neither a base slug nor a page id field.
            if (Table == PagesTable)
            {
                return false;
            }

            if (Table.IsEmpty())
            {
                return false;
            }

            if (!IsPublishingEnabled)
            {
                return false;
            }

            if (Data.Get("baseslug").IsEmpty() && PageIDField.IsEmpty())
            {
                return false;
            }

            return true;
        }
    }

    public bool IsPublishingEnabled
    {
        get
        {
            // The pages table can never have publishing enabled, whatever the
            // autocreatepidonactive flag holds.
            return Table != PagesTable && Data.Get<bool>("autocreatepidonactive");
        }
    }

    internal void AddChildDatastore(string spid, bool fForceParentSPID)
    {
        Datastore childDatastore = Datastores.Get(spid);

        AddChildDatastore(childDatastore, fForceParentSPID);
    }

    internal void AddChildDatastore(Datastore childDatastore, bool fForceParentSPID)
    {
        List<string> childSpids = GetChildDatastoreNames().ToList();

        // The child name is appended only when it is not already listed, so repeated calls leave
        // no duplicates.
        if (!childSpids.Contains(childDatastore.Spid))
        {
            childSpids.Add(childDatastore.Spid);

            Update("childspid", childSpids.Join(","));
        }

        // The child's parent is overwritten only when it already had one or when forced; a child
        // with no parent and no force keeps none.
        if (!childDatastore.ParentDatastoreName.IsEmpty() || fForceParentSPID)
        {
            childDatastore.Update(ParentSpidKey, this.Spid);
        }
    }

    internal bool IsDbItems
    {
        get
        {
            return Data.Get<bool>("isdbitems");
        }
        set
        {
            Data.Update("isdbitems", value);

            // Switching the mode drops the cached collection so the next Items read builds the
            // matching collection type in ItemsGetter.
            _Items.Invalidate();
        }
    }

    internal Datastore AsDbItems()
    {
        // The flag is written only when it differs, which avoids needless record writes and cache
        // rebuilds; the store is returned for chaining.
        if (!IsDbItems)
        {
          IsDbItems = true;
        }

        return this;
    }

    internal Datastore AsOfItems()
    {
        if (IsDbItems)
        {
          IsDbItems = false;
        }

        return this;
    }

    /// <summary>
    /// Configures model views with the id as a string, the constant "spids", the name, and an array
    /// of the name and table.
    /// </summary>
    public static readonly Views.ModelViews.ItemConfiguration<Datastore> ModelViewConfiguration = new Views.ModelViews.ItemConfiguration<Datastore>(d => d.Id.ToString(), d => "spids", d => d.Name, sd => new string[] { sd.Name, sd.Table });

    public class Model : DataModel<Datastore>
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("label", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string Label { get; set; }

        [Newtonsoft.Json.JsonProperty("spidtable", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string DatabaseTable { get; set; }

        [Newtonsoft.Json.JsonProperty("parentspid", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string ParentDatastoreName { get; set; }

        public override string GetPropertyValue(Datastore item, string property)
        {
            // Reads the raw record field named by the property, without the trimming or
            // lowercasing the Datastore properties apply.
            return item.Data.Get(property);
        }
    }
}
