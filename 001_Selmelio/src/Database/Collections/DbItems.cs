using Selmelio.Core;
using System.Collections.Concurrent;
using System.Reflection;
using Newtonsoft.Json;

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The items of a table that are read from the database each time they are asked for, for
    /// tables too large to keep in memory. Everyone who wants to know of such a table hears of it
    /// through Hooks.OnInstantiated.
    /// </summary>
    public abstract class DbItems
    {
        public static class Hooks
        {
            public static ConcurrentBag<Action<DbItems>> OnInstantiated { get; } = new ConcurrentBag<Action<DbItems>>();
        }

        protected DbItems(Ado.Database database, string table)
        {
            Database = database;
            Table = database.Tables.GetOrCreate(table);
            foreach (var hook in Hooks.OnInstantiated.ToArray())
            {
                try
                {
                    hook(this);
                }
                catch (Exception ex)
                {
                    Selmelio.Database.Hooks.Logger?.Invoke($"[{table}] a hook on its items failed because {ex.Message}");
                }
            }
        }

        public Ado.Database Database { get; }

        public Ado.DatabaseTable Table { get; }
    } // DbItems

    public abstract class DbItems<T, TModel> : DbItems where T : DbItem where TModel : DbItemData<T>
    {
        protected DbItems(Ado.Database database, string table) : base(database, table)
        {
            Lookups = new DbItemsLookups(this);
            // The table has the columns of its items from the start, so a query of a table no item
            // was written to yet names no missing column.
            Table.AddColumns(DbItemData<T>.Columns(typeof(TModel)));
        }

        public abstract T CreateInstance(Record record);

        public DbItemsLookups Lookups { get; }

        private T[] ToItems(IEnumerable<Record> records)
        {
            return records.Select(CreateInstance).Where(i => i != null).ToArray();
        }

        /// <summary>
        /// Every item, by id.
        /// </summary>
        public Dictionary<int, T> All()
        {
            return ToItems(Table.Query()).ToDictionary(i => i.Id);
        }

        /// <summary>
        /// The items whose columns equal the values.
        /// </summary>
        public T[] Query(Dictionary<string, string> conditions)
        {
            return ToItems(Table.Query(conditions, 0));
        }

        /// <summary>
        /// The items of the rows matching an SQL where clause.
        /// </summary>
        public T[] Query(string where)
        {
            return ToItems(Table.Query(where));
        }

        public bool Get(int id, out T item)
        {
            item = Query(new Dictionary<string, string> { { "id", id.ToString() } }).FirstOrDefault();
            return item != null;
        }

        public virtual AsyncResult<T> Create(TModel model)
        {
            return Create(model.ToCreate());
        }

        /// <summary>
        /// Inserts a row, adding the columns the table lacks.
        /// </summary>
        public AsyncResult<T> Create(Dictionary<string, string> values)
        {
            if (!Table.Insert(values, out var record, out var errorMessage))
            {
                return new AsyncResult<T>($"[{Table.Name}] could not create an item because {errorMessage}");
            }
            return new AsyncResult<T>(CreateInstance(record));
        }

        public bool Delete(T item, out string errorMessage)
        {
            return Table.Delete(item.Id, out errorMessage);
        }

        public class DbItemsLookups
        {
            internal DbItemsLookups(DbItems<T, TModel> master)
            {
                Master = master;
            }

            private DbItems<T, TModel> Master { get; }

            /// <summary>
            /// A lookup of the items by the value of a column.
            /// </summary>
            public DbItemsLookup<TKey> Create<TKey>(string column)
            {
                return new DbItemsLookup<TKey>(Master, column);
            }
        } // DbItemsLookups

        /// <summary>
        /// Finds an item by the value of one column, in the database each time, so an item
        /// written elsewhere is found too.
        /// </summary>
        public class DbItemsLookup<TKey>
        {
            internal DbItemsLookup(DbItems<T, TModel> master, string column)
            {
                Master = master;
                Column = column;
            }

            private DbItems<T, TModel> Master { get; }

            public string Column { get; }

            /// <summary>
            /// The item with the lowest id when several hold the value.
            /// </summary>
            public bool TryGetValue(TKey key, out T item)
            {
                item = key == null ? null : GetAll(key).OrderBy(i => i.Id).FirstOrDefault();
                return item != null;
            }

            public T[] GetAll(TKey key)
            {
                return Master.Query(new Dictionary<string, string> { { Column, Converters.ToString(key) } });
            }
        } // DbItemsLookup
    } // DbItems<T, TModel>

    /// <summary>
    /// The values to create an item of a DbItems table with: the properties marked JsonProperty,
    /// under their JSON names. A null property is left out.
    /// </summary>
    public abstract class DbItemData<T> : iSerializable where T : DbItem
    {
        public virtual Dictionary<string, string> ToCreate()
        {
            var values = new Dictionary<string, string>();
            foreach (var (property, column) in ColumnProperties(GetType()))
            {
                var value = property.GetDatabaseValue(this);
                if (value != null) values[column] = value;
            }
            return values;
        }

        /// <summary>
        /// The columns of the items a model of that type creates.
        /// </summary>
        internal static IEnumerable<string> Columns(Type model) => ColumnProperties(model).Select(p => p.Column);

        private static IEnumerable<(PropertyInfo Property, string Column)> ColumnProperties(Type model)
        {
            foreach (var property in model.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<JsonPropertyAttribute>();
                if (attribute == null || !property.CanRead || property.GetIndexParameters().Length > 0) continue;
                yield return (property, attribute.PropertyName ?? property.Name.ToLowerInvariant());
            }
        }
    } // DbItemData

    /// <summary>
    /// The items of a DbItems table that belong to one parent, by the parent's id in a column.
    /// </summary>
    public abstract class DbItemChildren<TParent, TMaster, T, TModel>
        where TParent : DbItem
        where TMaster : DbItems<T, TModel>
        where T : DbItem
        where TModel : DbItemData<T>
    {
        protected DbItemChildren(TParent parent, TMaster master, string parentKey)
        {
            Parent = parent;
            Master = master;
            ParentKey = parentKey;
        }

        public TParent Parent { get; }
        public TMaster Master { get; }
        public string ParentKey { get; }

        public T[] All()
        {
            return Master.Query(new Dictionary<string, string> { { ParentKey, Parent.Id.ToString() } });
        }

        /// <summary>
        /// The new item is given the parent's id.
        /// </summary>
        public AsyncResult<T> Create(TModel model)
        {
            var values = model.ToCreate();
            values[ParentKey] = Parent.Id.ToString();
            return Master.Create(values);
        }
    } // DbItemChildren
} // Selmelio.Database.Collections
