
/*
 * Defines the internal actions a table tab calls for paging, searching and drag sorting. Each
 * handler reads the tab name from the query string and finds that tab in the current instance. It
 * ensures the tab is configured and takes the tab's first table, setting an error and returning
 * false if either lookup fails. Page and Search store their result in the request's "data" entry,
 * which is first set to false so that a failed call leaves false there. TableSort passes the whole
 * request to the table's Sort. None of them is a button or refreshes the view after running.
 */
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Actions
{
    public class Page<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest
    {
        public Page(View<TRequest> view) : base(view)
        {
            IsButton = false;
            RefreshAfter = false;
        }

        public const string ACTION = "table-page";

        public override string Name => ACTION;
        public override string Label => "";

        public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;


        private bool OnRequest(InstanceRequest<TRequest> req)
        {
            req.Request["data"] = false;
            string tab = req.QueryString.Get("tab");

            if (!req.Instance.Tabs.Get(tab, out var t))
            {
                req.SetErrorMessage("Tab not found.. tabname=" + tab);
                return false;
            }

            // Called before Tables is read so the table list is that of a configured tab.
            t.EnsureConfigured();

            // Only the first table of a tab is used, and any further tables are never paged.
            var table = t.Tables.FirstOrDefault();
            if (table == null)
            {
                req.SetErrorMessage("No table found within tab.  tabname=" + tab);
                return false;
            }

            // For ObjectTable this is an HTML string of rows, where page n starts at item n times
            // Rows.Maximum.
            req.Request["data"] = table.Page(req.Request);

            return true;
        }
    }

    public class Search<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest
    {
        public Search(View<TRequest> view) : base(view)
        {
            IsButton = false;
            RefreshAfter = false;
        }

        public const string ACTION = "table-search";

        public override string Name => ACTION;
        public override string Label => "";

        public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;


        private bool OnRequest(InstanceRequest<TRequest> req)
        {
            req.Request["data"] = false;
            string tab = req.Q("tab");

            if (!req.Instance.Tabs.Get(tab, out var t))
            {
                req.SetErrorMessage("Tab not found. tabname=" + tab);
                return false;
            }

            t.EnsureConfigured();

            var table = t.Tables.FirstOrDefault();
            if (table == null)
            {
                req.SetErrorMessage("No table found within tab.  tabname=" + tab);
                return false;
            }

            // The stored value is a SearchResult holding the total hit count and the row HTML for
            // the requested page.
            req.Request["data"] = table.Search(req.Request);

            return true;
        }
    }

    public class TableSort<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest
    {
        public TableSort(View<TRequest> view) : base(view)
        {
            IsButton = false;
            RefreshAfter = false;
        }

        public const string ACTION = "table-sort";

        public override string Name => ACTION;
        public override string Label => "Sort";

        public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;


        private bool OnRequest(InstanceRequest<TRequest> req)
        {
            req.Request["data"] = false;
            string tab = req.QueryString.Get("tab");

            if (!req.Instance.Tabs.Get(tab, out var t))
            {
                req.SetErrorMessage("Tab not found. tabname=" + tab);
                return false;
            }

            t.EnsureConfigured();

            var table = t.Tables.FirstOrDefault();
            if (table == null)
            {
                req.SetErrorMessage("No table found within tab.  tabname=" + tab);
                return false;
            }

            // Unlike Page and Search, the table's return value is the action's result and "data"
            // stays false; ObjectTable.Sort returns false unless overridden.
            return table.Sort(req);
        }

        /// <summary>
        /// Renders each row's sort cell as a drag handle carrying the row id, so row 42 gives
        /// data-id="42".
        /// </summary>
        public override string ToHtml<T>(string template, iRow<T> row)
        {
            return $"<a class=\"handle\" data-id=\"{row.Id}\"><i class=\"fa fa-th\"></i></a>";
        }
    }
}
