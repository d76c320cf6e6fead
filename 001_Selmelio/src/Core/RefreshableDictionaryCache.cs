using System.Collections.Concurrent;

namespace Selmelio.Core
{
    /// <summary>
    /// A dictionary made by its getter on first use. After Invalidate the next read makes it
    /// again, but keeps the values handed out before for the keys that are still there, merging
    /// the fresh values into them, so references already held see the new data.
    /// </summary>
    public abstract class RefreshableDictionaryCache<TKey, TValue>
    {
        private readonly Func<ConcurrentDictionary<TKey, TValue>> _Getter;
        private readonly object _Locker = new object();
        private ConcurrentDictionary<TKey, TValue> _Value;
        private ConcurrentDictionary<TKey, TValue> _Stale;

        protected RefreshableDictionaryCache(Func<ConcurrentDictionary<TKey, TValue>> getter)
        {
            _Getter = getter;
        }

        public bool IsValueCreated => _Value != null;

        public ConcurrentDictionary<TKey, TValue> Value
        {
            get
            {
                var value = _Value;
                if (value != null) return value;
                lock (_Locker)
                {
                    if (_Value != null) return _Value;
                    var fresh = _Getter();
                    if (_Stale != null)
                    {
                        foreach (var pair in fresh.ToArray())
                        {
                            if (_Stale.TryGetValue(pair.Key, out var stale))
                            {
                                Merge(stale, pair.Value);
                                fresh[pair.Key] = stale;
                            }
                        }
                        _Stale = null;
                    }
                    return _Value = fresh;
                }
            }
        }

        /// <summary>
        /// Copies what the fresh value holds into the stale one, which stays in the dictionary.
        /// </summary>
        public abstract void Merge(TValue stale, TValue fresh);

        public void Invalidate()
        {
            lock (_Locker)
            {
                if (_Value != null) _Stale = _Value;
                _Value = null;
            }
        }
    } // RefreshableDictionaryCache
} // Selmelio.Core
