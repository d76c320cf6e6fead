namespace Selmelio.Database.Collections
{
    /// <summary>
    /// A row that links an item of T1 to an item of T2; the collection knows which columns hold
    /// the two ids.
    /// </summary>
    public abstract class OfItemXref<T1, T2> : OfItem where T1 : OfItem where T2 : OfItem
    {
        protected OfItemXref(Record data) : base(data)
        {
        }
    } // OfItemXref
} // Selmelio.Database.Collections
