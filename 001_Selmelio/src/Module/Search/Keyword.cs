/*
 * Represents one search keyword stored as a datastore item and renders it as a virtual page.
 * KeywordPage fills an HTML template with the keyword's title and body. It then asks the search
 * API for the first page of results for the keyword's Term and inserts the joined result items.
 * Term is built from Value, which falls back to Name when no override is stored. AddTo exposes the
 * name, override and description fields in the editor under this Spid.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Selmelio.Module.Search
{
    public class Keyword : OfItem, IPageable
    {
        /// <summary>
        /// Datastore id for keyword items; `new` hides the base class's Spid.
        /// </summary>
        public new const string Spid = "search-keywords";

        public const string BaseSlug = "/keywords/";

        private API API { get { return WEBSITE.SearchAPI(); } }

        public Keyword(DatastoreItem datastoreItem) : base(datastoreItem)
        {
            // The Term is wrapped in Cached, so constructing a Keyword does not build a search
            // Term.
            _Term = new Cached<Term>(() =>
            {
                return new Term(Value);
            });
        }

        /// <summary>
        /// The stored "value_" override wins, otherwise Name: a keyword named "Red Shoes" with no
        /// override searches for "Red Shoes".
        /// </summary>
        public string Value { get { return base.Data.Get("value_").OrDefault(Name); } }
        public string Body { get { return base.Data.Get("body"); } }
        public string CleanUrl
        {
            get { return base.Data.Get("cleanurl"); }
            set { base.Data.Update("cleanurl", value); }
        }

        /// <summary>
        /// Results per page; 100 when "perpage" is not stored.
        /// </summary>
        public int PerPage { get { return base.Data.Get<int>("perpage").OrDefault(100); } }

        private Cached<Term> _Term { get; }
        private Term Term { get { return _Term.Value; } }

        public async Task<string> GetPageContent()
        {
            AsyncResult<SearchersResult> pageOne = await GetPage(0);
            
            // A failed AsyncResult converts to false here, and its message is rendered inline as
            // an error div instead of being thrown to the page.
            if(!pageOne)
            {
                return $"<div class=\"error\">{pageOne.ErrorMessage}</div>";
            }

            // Result items are concatenated with no separator.
            return pageOne.Data.Items.Join("");
        }

        /// <summary>
        /// GetPageContent passes 0 to get the first page; the page size comes from PerPage.
        /// </summary>
        internal Task<AsyncResult<SearchersResult>> GetPage(int page)
        {
            return API.Searchers.Search(new SearchRequest(Term, page, "", "", PerPage));
        }

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("name", "Page Title"),
                new TextField("value_", "Keyword Override"),
                new HtmlField("body", "Description"));
        }

        public class Model : OfItemData<Keyword>
        {
            public Model(string keyword) { Name = keyword; }
            /// <summary>
            /// Only the keyword is normalised, e.g. " Red Shoes " is stored as "red shoes". The
            /// one-argument constructor sets no Value, so Keyword.Value then falls back to Name.
            /// </summary>
            public Model(string title, string keyword) { Name = title; Value = keyword.Trim().ToLower(); }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("value_")] public string Value { get; set; }
            [JsonProperty("body")] public string Body { get; set; }
        }

        public IPage ToPage()
        {
            return new KeywordPage(this);
        }
        
        public class KeywordPage : VirtualPage<Keyword>
        {
            public KeywordPage(Keyword item) : base(item)
            {
            }

            protected override async Task<string> GetInnerHtml()
            {
                // Title and body are filled before the search runs, so a failed search still
                // yields a page with its heading and description.
                string template = WEBSITE.RESOURCES.Text("/functions/modules/search/sections/keyword/container.html")
                                            .ReplacePlaceholder("title", Item.Name.Capitalize())
                                            .ReplacePlaceholder("body", Item.Body);

                string items = await Item.GetPageContent();

                // Item.Value is the effective search text, so it includes the Name fallback.
                return template.ReplacePlaceholder("items", items)
                               .ReplacePlaceholder("keyword", Item.Value)
                               .ReplacePlaceholder("keywordid", Item.Id);
            }
        }
    }
}
