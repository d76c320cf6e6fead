namespace Selmelio.Core
{
    /// <summary>
    /// A cached value of any type, for keeping several to invalidate together.
    /// </summary>
    public abstract class Cached
    {
        public abstract bool IsValueCreated { get; }
        public abstract void Invalidate();
    } // Cached

    /// <summary>
    /// A value made by its getter on first use and kept until Invalidate.
    /// </summary>
    public class Cached<T> : Cached
    {
        private readonly Func<T> _Getter;
        private readonly object _Locker = new object();
        private bool _IsValueCreated;
        private T _Value;

        public Cached(Func<T> getter)
        {
            _Getter = getter;
        }

        public override bool IsValueCreated => _IsValueCreated;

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

        public override void Invalidate()
        {
            lock (_Locker)
            {
                _IsValueCreated = false;
                _Value = default;
            }
        }
    } // Cached
} // Selmelio.Core
