/*
 * Converts importer items to and from string dictionaries through Core.TypePopulator<T>. Going
 * out, ToData builds the dictionary from the item and then passes it to the item's OnSerialize, so
 * a subclass can add or change entries. Going in, Convert builds instances from plain dictionaries
 * or from DatabaseTableRecord.Data. Every call makes its own populator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.DatabaseRelay.ObjectModel
{
    public abstract class CollectionImporterItem
    {
        public abstract int GetId();
        /// <summary>
        /// Virtual with a default of true, so an item counts as valid unless a subclass overrides
        /// this.
        /// </summary>
        public virtual bool IsValid() => true;
        /// <summary>
        /// Runs after the populator has filled the dictionary, so entries written here replace
        /// populated ones with the same key.
        /// </summary>
        public virtual void OnSerialize(Dictionary<string, string> d) { }
    }

    public static class Extensions
    {
        public static Dictionary<string, string>[] ToData<T>( this IEnumerable<T> items )
            where T : CollectionImporterItem
        {
            var populator = new Core.TypePopulator<T>();
            var rows = new List<Dictionary<string, string>>();
            // ToArray enumerates the source sequence once, up front, before any dictionary is
            // built.
            foreach (var item in items.ToArray())
            {
                var d = populator.ToDataDictionary(item);
                item.OnSerialize(d);
                rows.Add(d);
            }
            return rows.ToArray();
        }
        public static Dictionary<string, string> ToData<T>( this T item  )
            where T : CollectionImporterItem
        {
            var populator = new Core.TypePopulator<T>();
            var d = populator.ToDataDictionary(item);
            item.OnSerialize(d);
            return d;
        }



        /// <summary>
        /// Lazy: nothing is created until the result is enumerated, not even the populator, and
        /// each enumeration creates fresh instances.
        /// </summary>
        public static IEnumerable<T> Convert<T>(this IEnumerable<Selmelio.Database.DatabaseTableRecord> datas)
            where T : CollectionImporterItem
        {
            var populator = new Core.TypePopulator<T>();
            foreach (var data in datas)
            {
                yield return populator.CreateInstance(data.Data);
            }
        }

        public static IEnumerable<T> Convert<T>(this IEnumerable<Dictionary<string, string>> datas )
            where T : CollectionImporterItem
        {
            var populator = new Core.TypePopulator<T>();
            foreach( var data in datas )
            {
                yield return populator.CreateInstance( data );
            }
        }

        public static T Convert<T>(this Dictionary<string, string> data)
            where T : CollectionImporterItem
        {
            var populator = new Core.TypePopulator<T>();
            return populator.CreateInstance( data );
        }
    }
}
