using Selmelio.Core;

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The positions of an item in the lists it is ordered in, one column of its row per list
    /// (for example "listorder"). A missing position reads as 0.
    /// </summary>
    public class OfItemListOrders
    {
        public OfItemListOrders(Record record)
        {
            Record = record;
        }

        private Record Record { get; }

        public int Get(string key)
        {
            return Record.Get<int>(key);
        }

        /// <summary>
        /// Writes only a changed position.
        /// </summary>
        public void Update(string key, int value)
        {
            if (Record.Get(key) == value.ToString()) return;
            Record.Update(key, value);
        }
    } // OfItemListOrders
} // Selmelio.Database.Collections
