namespace Selmelio.Core
{
    public static class ActionExtensions
    {
        /// <summary>
        /// A thread-safe Lazy of the getter.
        /// </summary>
        public static Lazy<T> GetLazy<T>(this Func<T> getter)
        {
            return new Lazy<T>(getter, true);
        }

        /// <summary>
        /// A thread-safe Lazy of the getter, for an object that keeps it: this.GetLazy(...).
        /// </summary>
        public static Lazy<T> GetLazy<T>(this object owner, Func<T> getter)
        {
            return new Lazy<T>(getter, true);
        }

        /// <summary>
        /// Runs action on every item, several at a time and in no set order, and reports the part
        /// done so far, from 0 to 100, to progress (once per whole percent; calls may come from
        /// several threads).
        /// </summary>
        public static void Process<T>(this IEnumerable<T> items, Action<double> progress, Action<T> action)
        {
            Process(items, progress, action, -1);
        }

        /// <summary>
        /// Same as Process(items, progress, action), with at most threads items at a time (-1: no
        /// limit).
        /// </summary>
        public static void Process<T>(this IEnumerable<T> items, Action<double> progress, Action<T> action, int threads)
        {
            var all = items.ToArray();
            var done = 0;
            var reported = -1;
            progress?.Invoke(0);
            Parallel.ForEach(all, new ParallelOptions { MaxDegreeOfParallelism = threads > 0 ? threads : -1 }, item =>
            {
                action(item);
                var percent = (int)(100.0 * Interlocked.Increment(ref done) / all.Length);
                var last = Volatile.Read(ref reported);
                if (percent > last && Interlocked.CompareExchange(ref reported, percent, last) == last)
                {
                    progress?.Invoke(percent);
                }
            });
        }

        /// <summary>
        /// Runs work and writes "label: N ms" to log.
        /// </summary>
        public static void TimeOf(System.Action work, System.Action<string> log, string label)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                work();
            }
            finally
            {
                watch.Stop();
                log?.Invoke(label + ": " + watch.ElapsedMilliseconds + " ms");
            }
        }

        /// <summary>
        /// Runs action on every item, several at a time and in no set order.
        /// </summary>
        public static void Process<T>(this IEnumerable<T> items, Action<T> action)
        {
            Parallel.ForEach(items, action);
        }
    } // ActionExtensions
} // Selmelio.Core
