namespace Selmelio.Core
{
    /// <summary>
    /// A value made by its getter on first use and kept until Invalidate.
    /// </summary>
    public class Cached<T>
    {
        private readonly Func<T> _Getter;
        private readonly object _Locker = new object();
        private bool _IsValueCreated;
        private T _Value;

        public Cached(Func<T> getter)
        {
            _Getter = getter;
        }

        public bool IsValueCreated => _IsValueCreated;

        public T Value
        {
            get
            {
                if (_IsValueCreated) return _Value;
                lock (_Locker)
                {
                    if (!_IsValueCreated)
                    {
                        _Value = _Getter();
                        _IsValueCreated = true;
                    }
                    return _Value;
                }
            }
        }

        public void Invalidate()
        {
            lock (_Locker)
            {
                _IsValueCreated = false;
                _Value = default;
            }
        }
    } // Cached
} // Selmelio.Core
