/*
 * Acts as the per-website entry point of the search module, holding one lazily built instance of
 * each sub-service: keywords, searchers, settings, synonyms, term modifiers and website searches.
 * Each sub-service is handed this object so it can reach the website and its sibling services, and
 * none is constructed until its property is first read. Refresh reloads synonyms and then term
 * modifiers before logging completion.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;
using System.Web;

namespace Selmelio.Module.Search
{
    public class API
    {
        public const string Module = "Search";
        public iWebsite WEBSITE { get; }
        public API(iWebsite website)
        {
            WEBSITE = website;
            _Keywords = ApplicationExtensions.GetLazy<Keywords>(() => { return new Keywords(this); });
            _Searchers = ApplicationExtensions.GetLazy<Searchers>(() => { return new Searchers(this); });
            // Settings is read from the first item of the search-settings datastore, creating the
            // datastore or item when absent; building it can also set up the search page (see
            // Settings).
            _Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
            _Synonyms = ApplicationExtensions.GetLazy<Synonyms>(() => { return new Synonyms(this); });
            _TermModifiers = ApplicationExtensions.GetLazy<TermModifiers>(() => { return new TermModifiers(this); });
            _WebsiteSearches = ApplicationExtensions.GetLazy<WebsiteSearches>(() => { return new WebsiteSearches(this); });
        }

        private Lazy<Keywords> _Keywords { get; }
        public Keywords Keywords => _Keywords.Value;

        private Lazy<Settings> _Settings { get; }
        public Settings Settings => _Settings.Value;
        private Settings SettingsGetter()
        {
            return new Settings(
                this,
                WEBSITE.Datastores.GetOrCreate("search-settings").Items.FirstOrCreate()
            );
        }

        private Lazy<Searchers> _Searchers { get; }
        public Searchers Searchers => _Searchers.Value;

        private Lazy<Synonyms> _Synonyms { get; }
        public Synonyms Synonyms => _Synonyms.Value;

        private Lazy<TermModifiers> _TermModifiers { get; }
        public TermModifiers TermModifiers => _TermModifiers.Value;

        private Lazy<WebsiteSearches> _WebsiteSearches { get; }
        public WebsiteSearches WebsiteSearches => _WebsiteSearches.Value;

        public void Refresh()
        {
            // Reading these properties here builds either service first if it has not been created
            // yet.
            Synonyms.Refresh();
            TermModifiers.Refresh();
            ConsoleLogger.Important(WEBSITE, GetType(), "Refresh Complete.");
        }
    }

}
