namespace Selmelio.Database.Collections
{
    /// <summary>
    /// An item over one row that is read from the database whenever it is asked for, not kept in
    /// memory with the others.
    /// </summary>
    public abstract class DbItem
    {
        protected DbItem(Record data)
        {
            Data = data;
        }

        public Record Data { get; }

        public virtual int Id => Data.Id;

        public virtual string Name => Data.Get("name");
    } // DbItem
} // Selmelio.Database.Collections
