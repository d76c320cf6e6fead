using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// The texts an item can be found by (its name, keywords, codes...), in order of importance:
    /// a match in an earlier phrase scores a little higher than one in a later phrase. Empty texts
    /// are left out.
    /// </summary>
    public class Phrases : IEnumerable<string>
    {
        private readonly List<string> _All = new List<string>();

        public Phrases(params string[] phrases)
        {
            Add(phrases);
        }

        public Phrases(IEnumerable<string> phrases)
        {
            Add(phrases?.ToArray());
        }

        /// <summary>
        /// Appends more texts after the ones already held.
        /// </summary>
        public Phrases Add(params string[] phrases)
        {
            if (phrases == null) return this;
            foreach (var text in phrases)
            {
                if (string.IsNullOrWhiteSpace(text)) continue;
                _All.Add(text);
            }
            return this;
        }

        public string[] All => _All.ToArray();

        public int Count => _All.Count;

        public IEnumerator<string> GetEnumerator() => _All.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(" | ", _All);
    }
}
