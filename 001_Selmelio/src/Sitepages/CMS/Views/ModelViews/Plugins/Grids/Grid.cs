/*
 * Renders an editable two-dimensional table: columns come from the X items, rows from the Y items,
 * and each cell is a text input holding ValueGetter's value for that pair. Rendering flows from
 * Grid.ToHtml through GridColumns and GridRows down to GridRow, GridRowCells and GridRowCell, each
 * keeping a back reference to the grid. Edits return through Update, which finds the row item from
 * the request Id and the column item from the x value each cell carries. Search and Page serve
 * further pages of rows, each capped at GridRows.Maximum.
 */
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.OfficeOpenXml;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Reflection;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public partial class Grid<TRequest, TX, TY> :
        Tables.iTable<TRequest>, iPlugin<TRequest>
        where TRequest : class, iWebsiteRequest
        where TX : class, iOfItem
        where TY : class, iOfItem
    {
        private Lazy<List<TX>> _XItems;
        private Lazy<List<TY>> _YItems;
        private Lazy<GridColumns<TRequest, TX, TY>> _Columns;
        private Lazy<GridRows<TRequest, TX, TY>> _Rows;
        /// <summary>
        /// {COUNTHTML} holds the overflow notice, {ATTRIBUTES} the extra table attributes and
        /// {COUNT} the total number of Y items.
        /// </summary>
        public const string Template = @"{COUNTHTML}<div class=""filter""><input type=""text"" class=""filter-input"" placeholder=""Enter Keywords to Filter this List - hit Enter to Search for More..."" /></div><table {ATTRIBUTES} data-count=""{COUNT}"" data-plugin=""table"">{COLUMNS}<tbody>{ROWS}</tbody></table>";
        /// <summary>
        /// Guards AddTo so the grid registers with a tab only once.
        /// </summary>
        private bool IsAddedToTab = false;
        public iWebsite WEBSITE => View.WEBSITE;

        public View<TRequest> View => Tab.View;

        public Tab<TRequest> Tab { get; }

        public List<TX> XItems => _XItems.Value;

        public List<TY> YItems => _YItems.Value;

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        private Func<IEnumerable<TX>> XItemsGetter { get; }

        private Func<IEnumerable<TY>> YItemsGetter { get; }

        private Func<TX, TY, string> ValueGetter { get; }

        private Action<TX, TY, string> UpdateHandler { get; }

        /// <summary>
        /// Getters and handlers are stored before Invalidate runs; SearchHandler starts as
        /// DefaultSearchHandler and can be replaced through its setter.
        /// </summary>
        public Grid(Tab<TRequest> tab, Func<IEnumerable<TX>> xItems, Func<IEnumerable<TY>> yItems, Func<TX, TY, string> valueGetter, Action<TX, TY, string> updateHandler)
        {
            Tab = tab;
            XItemsGetter = xItems;
            YItemsGetter = yItems;
            ValueGetter = valueGetter;
            UpdateHandler = updateHandler;
            _Logger = _Logger = this.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
            SearchHandler = DefaultSearchHandler;
            Invalidate();
        }

        public GridColumns<TRequest, TX, TY> Columns => _Columns.Value;
        public GridRows<TRequest, TX, TY> Rows => _Rows.Value;

        public string ValueFor(TX xItem, TY yItem)
        {
            return ValueGetter.Invoke(xItem, yItem);
        }

        public bool IsDownloadable { get; set; }

        public Dictionary<string, PropertyInfo> ExportableColumns => new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// Writes each entry as key="value" followed by a space, escaping double quotes in values
        /// as &amp;quot; so a quote in a value does not end the attribute early.
        /// </summary>
        private StringBuilder AttributesToHtml()
        {
            var builder = new StringBuilder();
            foreach (var attribute in Attributes)
            {
                builder.Append(attribute.Key + @"=""" + attribute.Value.DoReplace("\"", "&quot;") + "\" ");
            }
            return builder;
        }

        /// <summary>
        /// Header, first page of rows, overflow notice, item count and attributes are substituted
        /// into Template; Rows.ToHtml renders at most GridRows.Maximum rows.
        /// </summary>
        public string ToHtml(TRequest req)
        {
            return Template
                .ReplacePlaceholder("columns", Columns.ToHtml())
                .ReplacePlaceholder("rows", Rows.ToHtml())
                .ReplacePlaceholder("counthtml", CountHtml())
                .ReplacePlaceholder("count", YItems.Count.ToString())
                .ReplacePlaceholder("attributes", AttributesToHtml());
        }

        /// <summary>
        /// Returns markup only when there are more Y items than fit on one page: with Maximum 200
        /// and 250 items it yields "Displaying 200 of 250 items" inside a table-count div; with 200
        /// or fewer it returns an empty string.
        /// </summary>
        private string CountHtml()
        {
            var ycount = YItems.Count;
            var builder = new StringBuilder();
            if (GridRows<TRequest, TX, TY>.Maximum < ycount)
                builder.Append($"<div>Displaying {GridRows<TRequest, TX, TY>.Maximum} of {ycount} items. Use the search to find more.</div>");
            
            if (builder.IsEmpty())
                return string.Empty;

            return "<div class=\"table-count\">" + builder.ToString() + "</div>";
        }

        /// <summary>
        /// Registers with the given tab, then enables table and text-input support on the grid's
        /// own view.
        /// </summary>
        public void AddTo(Tab<TRequest> tab)
        {
            if (IsAddedToTab) return;
            IsAddedToTab = true;
            tab.AddTable(this);
            Tab.View.EnableTables();
            Tab.View.EnableTextInput();
        }

        public void AddTo(ExcelWorksheet worksheet)
        {

        }

        /// <summary>
        /// Receives all rows and the search words and returns the matches; Search counts and pages
        /// whatever it returns.
        /// </summary>
        public Func<IEnumerable<GridRow<TRequest, TX, TY>>, IEnumerable<string>, IEnumerable<GridRow<TRequest, TX, TY>>> SearchHandler { get; set; }

        /// <summary>
        /// A row matches when its Y item's name Has the words or when one word equals the item's Id
        /// as text, so searching 12 finds the item with Id 12.
        /// </summary>
        private IEnumerable<GridRow<TRequest, TX, TY>> DefaultSearchHandler(IEnumerable<GridRow<TRequest, TX, TY>> rows, IEnumerable<string> words)
        {
            return rows.Where(r => r.Item.Name.Has(words) || words.Contains(r.Item.Id.ToString()));
        }

        public void Download(InstanceRequest<TRequest> req)
        {

        }

        /// <summary>
        /// Resolves the edited cell: the row from the request Id and the column from the x value
        /// that GridRowCell puts on each input. Either one missing sets an error and returns false;
        /// otherwise the posted value goes to UpdateHandler and true is returned.
        /// </summary>
        public bool Update(InstanceRequest<TRequest> req)
        {
            var yitem = YItems.FirstOrDefault(i => i.Id == req.Request.Id);
            if (yitem == null)
            {
                req.SetErrorMessage("Y Item not found. id=" + req.Request.Id);
                return false;
            }
            var xitem = XItems.FirstOrDefault(i => i.Id == req.Request.QInt("x"));
            if (xitem == null)
            {
                req.SetErrorMessage("X Item not found. id=" + req.Request.QInt("x"));
                return false;
            }
            UpdateHandler.Invoke(xitem, yitem, req.Request.Request.P("value"));
            return true;
        }

        public bool Sort(InstanceRequest<TRequest> req)
        {
            return false;
        }

        public bool Toggle(InstanceRequest<TRequest> req, out string errorMessage)
        {
            errorMessage = "not implemented";
            return false;
        }

        /// <summary>
        /// Invalidates the whole grid rather than removing a single row.
        /// </summary>
        public void Remove(int id)
        {
            Invalidate();
        }

        public bool GetPreview(int id, out Preview preview, out string errorMessage)
        {
            errorMessage = "Not implemented";
            preview = null;
            return false;
        }

        public string[] JavascriptResourcePaths()
        {
            return new string[] { };
        }

        public string[] CssResourcePaths()
        {
            return new string[] { };
        }

        public Task<AsyncResult<Input>> GetFiltersInput(InstanceRequest<TRequest> req)
        {
            return Task.FromResult(new AsyncResult<Input>("filters are not available"));
        }

        public Task<AsyncResult> OnFilters(InstanceRequest<TRequest> req)
        {
            return Task.FromResult(new AsyncResult("filters are not available"));
        }

        /// <summary>
        /// The page number and search text come from the query string, and the text is split on
        /// single spaces into words. Total counts all matches while Data holds one page: page 2
        /// with Maximum 200 skips 400 matches and renders the next 200.
        /// </summary>
        public SearchResult Search(TRequest req)
        {
            var page = req.QueryString.Get<int>("page");
            var search = req.QueryString.Get("search");

            var found = SearchHandler.Invoke(Rows.All, search.Split(' ').ToList()).ToList();

            return new SearchResult
            {
                Total = found.Count(),
                Data = Rows.ToHtml(found.Skip(page * GridRows<TRequest, TX, TY>.Maximum)).ToString()
            };
        }

        /// <summary>
        /// Same paging as Search, but over all rows with no filtering.
        /// </summary>
        public string Page(TRequest req)
        {
            var page = req.QueryString.Get<int>("page");
            return Rows.ToHtml(Rows.All.Skip(page * GridRows<TRequest, TX, TY>.Maximum)).ToString();
        }

        private Lazy<ConsoleLogger> _Logger { get; }

        public ConsoleLogger Logger => _Logger.Value;

        /// <summary>
        /// Factories for the lazy column and row models; each model keeps a back reference to this
        /// grid.
        /// </summary>
        private GridColumns<TRequest, TX, TY> ColumnsGetter() => new GridColumns<TRequest, TX, TY>(this);

        private GridRows<TRequest, TX, TY> RowsGetter() => new GridRows<TRequest, TX, TY>(this);
    }
}
