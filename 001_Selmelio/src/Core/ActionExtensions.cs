namespace Selmelio.Core
{
    public static class ActionExtensions
    {
        /// <summary>
        /// A thread-safe Lazy of the getter.
        /// </summary>
        public static Lazy<T> GetLazy<T>(Func<T> getter)
        {
            return new Lazy<T>(getter, true);
        }
    } // ActionExtensions
} // Selmelio.Core
