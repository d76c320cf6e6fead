/*
 * Rewrites a search term with each stored TermModifier whose source occurs in it. It also checks
 * whether a given source/target pair is already stored.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Linq;

namespace Selmelio.Module.Search
{
    public class TermModifiers : OfItems<TermModifier, TermModifier.Model>
    {
        public TermModifiers(API api) : base(api.WEBSITE, TermModifier.Spid)
        {
            BySource = Lookups.CreateGroup(s => s.Source);
        }

        private OfItemsLookupGroup<string> BySource { get; }

        public override TermModifier CreateInstance(DatastoreItem datastoreItem)
        {
            return new TermModifier(datastoreItem);
        }

        public string Modify(string searchTerm)
        {
            // Matching ignores case, so "Shoes" in the search term matches the source "shoes".
            TermModifier[] modifiers = All.Values.Where(m => searchTerm.Contains(m.Source, System.StringComparison.OrdinalIgnoreCase)).ToArray();
            if (modifiers.Length == 0)
            {
                return searchTerm;
            }

            // Longest sources go first. With rules "running shoes"→"trainers" and
            // "shoes"→"footwear", "running shoes sale" becomes "trainers sale" before the shorter
            // rule is applied. Only the modifiers found in the original term are applied.
            foreach (TermModifier modifier in modifiers.OrderByDescending(m => m.Source.Length))
            {
                searchTerm = searchTerm.DoReplace(modifier.Source, modifier.Target);
            }

            return searchTerm;
        }

        internal bool Exists(string source, string target)
        {
            return All.Values.Any(s => s.Source.IsSameAs(source) && s.Target.IsSameAs(target));
        }
    }
}
