/*
 * Holds a list of objects and renders, pages, searches, filters, toggles, updates and previews
 * them as an HTML table inside a tab. Items come from a getter delegate whose result is cached as
 * an array. Every read goes through Items, which applies the posted filters to that array, and
 * Invalidate clears the cache and rebuilds Rows. Search turns items into rows, scores them in
 * parallel and pages the ordered hits by Rows.Maximum. A Maximum of 0 means everything on page 0
 * and nothing on later pages. The search, item-search, update and preview handlers are delegates
 * the owner can set after construction.
 */
using Selmelio.Module.Pages3;
using Selmelio.Module.Pages3.Content;
using Selmelio.Module.Search;
using System.Collections.Concurrent;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    public class ObjectTable<TRequest, T> : Table, iTable<TRequest, T> where TRequest : class, iWebsiteRequest where T : class
    {
        private Func<IEnumerable<T>> ItemsGetter;

        public iWebsite WEBSITE => Tab.WEBSITE;

        public Tab<TRequest> Tab { get; }

        internal Cached<T[]> _Items { get; }

        /// <summary>
        /// Filtering runs on every call against the posted form, so the same cached array can give
        /// different results per request; the cache itself is never filtered.
        /// </summary>
        public IEnumerable<T> Items(TRequest req) => Filters.Filter(_Items.Value, req.Post);

        public bool IsDownloadable { get; set; } = true;

        public bool IsDebugEnabled { get; set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public Relevance MinimumSearchRelevance { get; set; } = Relevance.Low;

        public ItemConfiguration<T> ItemConfiguration { get; }


        public ObjectTable(Tab<TRequest> tab, Func<IEnumerable<T>> items, ItemConfiguration<T> itemConfiguration)
        {
            Tab = tab;
            ItemConfiguration = itemConfiguration;
            ItemsGetter = items;

            SearchHandler = DefaultSearchHandler;
            // Both handlers are public properties that can be replaced, and DefaultSearchHandler
            // calls whatever ItemSearchHandler holds at search time.
            ItemSearchHandler = DefaultItemSearchHandler;
            // The getter runs lazily through Cached, so it is not run by the constructor;
            // Invalidate drops this cached array, so the next read runs the getter again.
            _Items = new Cached<T[]>(() => ItemsGetter.Invoke().ToArray());
            Filters = new Filters<TRequest, T>();
            // ColumnsGetter is virtual and called from the constructor, so an override runs before
            // a subclass's own constructor body has run.
            Columns = ColumnsGetter();

            Rows = new Rows<TRequest, T>(this);
            // The logger is created on first use of Logger, through the website service of the
            // tab's view.
            _Logger = ApplicationExtensions.GetLazy<ConsoleLogger>(() => this.Tab.View.WEBSITE.SERVICE.GetLogger(this));
        }

        private static Func<IEnumerable<T>> Convert(Func<Task<AsyncResult<IEnumerable<T>>>> itemsGetter)
        {
            // Turns an async getter into a synchronous one by running the task and waiting for it.
            // The data is returned only when the AsyncResult converts to true; otherwise an empty
            // array is returned.
            Func<IEnumerable<T>> _ = () =>
            {
                IEnumerable<T> result = new T[0];

                Task.Run(async () =>
                {
                    var r = await itemsGetter.Invoke();
                    if (r)
                    {
                        result = r.Data;
                    }
                }).Wait();
                return result;
            };
            return _;
        }


        public ObjectTable(Tab<TRequest> tab, Func<Task<AsyncResult<IEnumerable<T>>>> itemsGetter, ItemConfiguration<T> itemConfiguration) : this(tab, Convert(itemsGetter), itemConfiguration)
        {
        }

        public Filters<TRequest, T> Filters { get; }

        public void Invalidate()
        {
            _Items.Invalidate();
            // The new rows keep the maximum and the row handlers set on the old ones.
            var rows = Rows;
            Rows = new Rows<TRequest, T>(this) { Maximum = rows.Maximum };
            foreach (var onRow in rows.OnRow) Rows.OnRow.Add(onRow);
        }

        public virtual Columns<TRequest, T> ColumnsGetter()
        {
            return new Columns<TRequest, T>(this);
        }

        public Rows<TRequest, T> Rows { get; private set; }

        public Columns<TRequest, T> Columns { get; }


        internal virtual string AttributesToHtml(TRequest req)
        {
            // Pagination is reported only for a positive limit, so Maximum 200 gives "true" and
            // Maximum 0 gives "false".
            Attributes["data-pagination-enabled"] = (Rows.Maximum > 0).ToString().ToLower();

            var html = new StringBuilder();
            // Entries are copied before the loop. Double quotes in each value become &quot; so the
            // value stays inside its attribute, while keys are written unchanged.
            foreach (var i in Attributes.ToArray())
            {
                html.Append($"{i.Key}=\"{i.Value.DoReplace("\"", "&quot;")}\" ");
            }

            html.Append(JavascriptResourcePaths().Select(i => i.ToJavascriptResourcePath()).ToJavascriptsAttribute())
                .Append(CssResourcePaths().Select(i => i.ToCssResourcePath()).ToCssAttribute());

            return html.ToString();
        }

        public virtual string ToHtml(TRequest req)
        {
            // Items are filtered once, and the same array feeds the rows, the count text and the
            // count placeholder, so all three agree.
            var items = Items(req).ToArray();

            return Tab.WEBSITE.RESOURCES.Text("/functions/modules/solrivan/templates/app-plugin-container-table.html")
                      .ReplacePlaceholder("title", Tab.Label)
                      .ReplacePlaceholder("icon", Tab.Icon)
                      .ReplacePlaceholder("columns", Columns.ToHtml(req))
                      .ReplacePlaceholder("rows", Rows.ToHtml(req, items))
                      .ReplacePlaceholder("counthtml", GetTableCountHtml(req, items))
                      .ReplacePlaceholder("count", items.Length.ToString())
                      .ReplacePlaceholder("attributes", AttributesToHtml(req))
                      .ReplacePlaceholder("plugin", Type.ToName());
        }

        public string SubTitle { get; set; }

        private string GetTableCountHtml(TRequest req, T[] items)
        {
            var html = new StringBuilder();
            if (!SubTitle.IsEmpty())
            {
                html.Append($"<div>{SubTitle}</div>");
            }

            int totalItems = items.Length;
            // A limit that cuts the list, such as Maximum 200 with 350 items, gives "Displaying
            // 200 of 350 item(s)"; Maximum 0 with 150 items gives "150 item(s)".
            if (Rows.Maximum > 0 && Rows.Maximum < totalItems)
            {
                html.Append($"<div>Displaying {Rows.Maximum} of {totalItems} item(s). Use the search to find more.</div>");
            }
            else
            {
                html.Append($"<div>{totalItems} item(s)</div>");
            }
            return html.ToString();
        }
        bool IsAddedToTab = false;
        public void AddTo(Tab<TRequest> tab)
        {
            // The flag lets AddTo take effect once per table, and later calls do nothing even with
            // another tab. Tables are enabled on the view of the constructor's tab, not the tab
            // passed in.
            if (IsAddedToTab)
            {
                return;
            }
            IsAddedToTab = true;
            tab.AddTable(this);
            Tab.View.EnableTables();
        }

        public virtual string Page(TRequest req)
        {
            // Pages are zero-based, so with Maximum 200 page 2 skips 400 items and Rows.ToHtml
            // receives the rest. With no limit, only page 0 returns rows and later pages return an
            // empty string.
            int page = req.Request.QueryString.Get<int>("page");
            var items = Items(req);

            if (Rows.Maximum == 0)
            {
                if (page > 0)
                {
                    return string.Empty;
                }
                else
                {
                    return Rows.ToHtml(items).ToString();
                }
            }
            return Rows.ToHtml(items.Skip(page * Rows.Maximum)).ToString();
        }


        public SearchResult Search(TRequest req)
        {
            int page = req.QueryString.Get<int>("page");
            string srchval = req.Post.Get("search");
            // The posted "search" value becomes the term, and every filtered item is wrapped as a
            // row before scoring.
            var search = new Term(srchval);

            var items = Items(req);
            var results = SearchHandler.Invoke(Rows.ToRows(items).ToArray(), search).ToArray();

            // Total always counts every hit. Data holds the hits from page times Maximum onward,
            // or all of them on page 0 when Maximum is 0.
            if (Rows.Maximum == 0)
            {
                if (page > 0)
                {
                    return new SearchResult()
                    {
                        Total = results.Count(),
                        Data = string.Empty
                    };
                }
                else
                {
                    return new SearchResult()
                    {
                        Total = results.Count(),
                        Data = Rows.ToHtml(results).ToString()
                    };
                }
            }
            return new SearchResult()
            {
                Total = results.Count(),
                Data = Rows.ToHtml(results.Skip(page * Rows.Maximum).ToArray()).ToString()
            };
        }

        public class SearchResultItem
        {
            public SearchResultItem(Row<TRequest, T> row, RelevanceScore score)
            {
                Row = row;
                RelevanceScore = score;
            }

            public Row<TRequest, T> Row { get; }

            public RelevanceScore RelevanceScore { get; }
        }

        public Func<Row<TRequest, T>[], Term, SearchResultItem[]> SearchHandler { get; set; }

        /// <summary>
        /// Default implementation for search
        /// </summary>
        private SearchResultItem[] DefaultSearchHandler(Row<TRequest, T>[] rows, Term term)
        {
            // A ConcurrentBag collects the scores because ItemSearchHandler runs on several
            // threads at once; the bag keeps no order, so the query below sets the order.
            var results = new ConcurrentBag<SearchResultItem>();

            Parallel.ForEach(rows, row =>
            {
                results.Add(ItemSearchHandler.Invoke(row, term));
            });

            // Hits below Relevance.Low are dropped. The rest are ordered by relevance level, then
            // by score within a level, highest first in both.
            return results.Where(i => i.RelevanceScore.Relevance >= Relevance.Low)
                          .OrderByDescending(i => i.RelevanceScore.Relevance)
                          .ThenByDescending(i => i.RelevanceScore.Score)
                          .ToArray();
        }


        /// <summary>
        /// This can be overriden to handle searching
        /// </summary>
        public Func<Row<TRequest, T>, Term, SearchResultItem> ItemSearchHandler { get; set; }
        public virtual SearchResultItem DefaultItemSearchHandler(Row<TRequest, T> row, Term term)
        {
            // Scores the row against the words that ItemConfiguration selects from its item.
            var score = term.GetRelevanceScore(ItemConfiguration.GetWordsToSearch(row.Item));
            return new SearchResultItem(row, score);
        }

        public ObjectTable<TRequest, T> Add(Filter<T> filter)
        {
            Filters.Add(filter);
            // Adding any filter also turns filtering on for the tab.
            Tab.IsFilteringEnabled = true;
            return this;
        }

        public bool Toggle(InstanceRequest<TRequest> req, out string errorMessage)
        {
            int colindex = req.QueryString.Get<int>("column");
            var column = Columns.All[colindex];
            if (column == null)
            {
                errorMessage = "Column not found at index=" + colindex;
                return false;
            }

            var id = req.QueryString.Get("linkid");
            if (id.IsEmpty())
            {
                errorMessage = "no id was sent in the payload";
                return false;
            }

            // The "linkid" query value is compared as a string against item ids, and only filtered
            // items are searched.
            var item = Items(req.Request).FirstOrDefault(i => ItemConfiguration.GetId(i) == id);
            if (item == null)
            {
                errorMessage = "no item found with the id [" + id + "]";
                return false;
            }
            else
            {
                errorMessage = null;

                // The "active" query value is read as an int and converted to a bool before the
                // column's handler receives it with the item.
                column.ToggleHandler.Invoke(item, req.QueryString.Get<int>("active").ToBoolean());
                return true;
            }
        }

        public Func<T, string, string, bool> UpdateHandler { get; set; }

        public bool Update(InstanceRequest<TRequest> req)
        {
            if (UpdateHandler == null)
            {
                req.SetErrorMessage("UpdateHandler is not set.");
                return false;
            }

            // Here ids are converted to integers and matched against the request id, unlike
            // Toggle, which compares strings.
            var item = Items(req.Request).FirstOrDefault(i => ItemConfiguration.GetId(i).ToInteger() == req.Request.Id);
            if (item == null)
            {
                req.SetErrorMessage("Item not found. id=" + req.Request.Id);
                return false;
            }

            // The handler receives the item with the posted "field" and "value", and its result
            // becomes the update's result.
            return UpdateHandler.Invoke(item, req.Request.Request.P("field"), req.Request.Request.P("value"));

        }




        /// <summary>
        /// Returns false, so sorting fails unless a subclass overrides this; TableSort returns this
        /// value as its own.
        /// </summary>
        public virtual bool Sort(InstanceRequest<TRequest> req)
        {
            return false;
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;

        public Task<AsyncResult<Selmelio.Module.Do.Input>> GetFiltersInput(InstanceRequest<TRequest> req)
        {
            // Builds the filter form from the posted values and returns it as an already completed
            // AsyncResult.
            return Task.FromResult(new AsyncResult<Selmelio.Module.Do.Input>(Filters.ToInput(req.Post)));
        }

        public Task<AsyncResult> OnFilters(InstanceRequest<TRequest> req)
        {
            return Filters.Set(req);
        }

        public ObjectTable<TRequest, T> WithRowColor(Func<T, string> foreground, Func<T, string> background)
        {
            Rows.WithRowColor(foreground, background);
            return this;
        }


        /// <summary>
        /// This depends only on the preview getter, while GetPreview also needs the item getter.
        /// </summary>
        public bool IsPreviewsEnabled => PreviewGetter != null;

        private Func<int, T> PreviewItemGetter;
        private Func<T, Preview> PreviewGetter;

        public void EnablePreviews(Func<int, T> previewItemGetter, Func<T, Preview> previewGetter)
        {
            PreviewItemGetter = previewItemGetter;
            PreviewGetter = previewGetter;

            // The attribute follows only previewGetter, and AttributesToHtml writes it into the
            // container.
            if (PreviewGetter == null)
            {
                Attributes["data-previews-enabled"] = "false";
            }
            else
            {
                Attributes["data-previews-enabled"] = "true";
            }
        }

        public bool GetPreview(int id, out Preview preview, out string errorMessage)
        {
            if ((PreviewItemGetter == null) || (PreviewGetter == null))
            {
                errorMessage = "Previews are not enabled on this table.";
                preview = null;
                return false;
            }

            // The item is loaded by id through PreviewItemGetter, not through Items, so neither
            // filters nor the cache are applied.
            var item = PreviewItemGetter(id);

            if (item == null)
            {
                errorMessage = $"The item with id [{id}] was not found";
                preview = null;
                return false;
            }

            preview = PreviewGetter(item);
            if (preview == null)
            {
                errorMessage = "Failed to get preview because the configured preview getter returned a null value";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// The id is unused; the items are read again and Rows is rebuilt with its settings.
        /// </summary>
        public void Remove(int id)
        {
            Invalidate();
        }
    }
}
