using System.Collections;

namespace Selmelio.Core
{
    public static class GenericCollectionExtensions
    {
        public static bool IsList(this object value)
        {
            return value is IList;
        }

        public static bool IsDictionary(this object value)
        {
            return value is IDictionary;
        }

        /// <summary>
        /// Null when the key is missing.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>
        /// Copies every entry of from, replacing the values of keys both hold.
        /// </summary>
        public static void Extend<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> from)
        {
            foreach (var item in from)
            {
                dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// The items by key; of items with the same key the last is kept.
        /// </summary>
        public static Dictionary<TKey, T> ToDictionaryLookup<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            var result = new Dictionary<TKey, T>();
            foreach (var item in items)
            {
                result[key(item)] = item;
            }
            return result;
        }

        public static bool HasInterface(this Type type, Type other)
        {
            return other.IsAssignableFrom(type);
        }
    } // GenericCollectionExtensions
} // Selmelio.Core
