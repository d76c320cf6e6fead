/*
 * Holds the Keyword items of the search-keywords datastore and indexes them by search value and by
 * clean URL slug. GetOrCreate returns the existing keyword for a value or creates one. When the
 * create locker is enabled, creation runs under a lock with a second lookup, so two concurrent
 * callers don't both create the same keyword. Publish hands off to the keywords page controller.
 */
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using System;
using System.Threading.Tasks;

namespace Selmelio.Module.Search
{
    public class Keywords : OfItems<Keyword, Keyword.Model>
    {
        private object GetOrCreateLocker = new object();

        internal KeywordsPageController PageController { get { return WEBSITE.PagesAPI().Pages.Controllers.Get<KeywordsPageController>(); } }

        public Keywords(API api) : base(api.WEBSITE, Keyword.Spid)
        {
            // The second function lower-cases and trims, so "Shoes " and "shoes" resolve to the
            // same keyword.
            ByValue = Lookups.Create(s => s.Value, s => s.ToLower().Trim());
            BySlug = Lookups.Create(i => i.CleanUrl);
        }

        internal OfItemsLookup<string> BySlug { get; }
        private OfItemsLookup<string> ByValue { get; }

        public override Keyword CreateInstance(DatastoreItem datastoreItem)
        {
            return new Keyword(datastoreItem);
        }

        internal bool Exists(string keyword)
        {
            return ByValue.ContainsKey(keyword);
        }

        public Keyword GetOrCreate(string keyword)
        {
            if(ByValue.TryGetValue(keyword, out Keyword existing))
            {
                return existing;
            }
            // Without the locker, two concurrent callers can both miss the lookup and both create
            // the keyword.
            if (!Models.IsCreateLockerEnabled)
            {
                return Create(new Keyword.Model(keyword));
            }
            lock (GetOrCreateLocker)
            {
                // Checked again inside the lock because another thread may have created the
                // keyword while this one waited.
                if (ByValue.TryGetValue(keyword, out existing))
                {
                    return existing;
                }
                return Create(new Keyword.Model(keyword));
            }
        }

        public Task Publish(Action<double, string> logger)
        {
            // Publishing runs synchronously; the returned task is already complete.
            PageController.Publish(logger);
            return Task.CompletedTask;
        }
    }
}
