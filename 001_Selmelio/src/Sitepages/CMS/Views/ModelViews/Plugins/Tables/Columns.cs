/*
 * Builds the ordered column list of an object table. The list order sets the header order, the
 * cell order in each row and the column index that the datatables ordering uses. A column can come
 * from a public property of T, from a value getter or from an action. The typed getter overloads,
 * the toggle button and the external link also register a filter on the table with the same label,
 * while property, image, icon, page-link and action columns add no filter. Public properties of T
 * are read once at construction into Available.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

using Selmelio;
using Selmelio.Core;
using Selmelio.Module.Pages3;
using Selmelio.Database.Collections;

using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    public class Columns<TRequest, T> where TRequest : class, iWebsiteRequest where T : class
    {
       

        public ObjectTable<TRequest, T> Table { get; }
        /// <summary>
        /// Position here is the rendered position and the index passed to the datatables ordering.
        /// </summary>
        public List<Column<TRequest, T>> All { get; } = new List<Column<TRequest, T>>();
        public Columns(ObjectTable<TRequest, T> table)
        {
            Table = table;
            Available = AvailableGetter();
        }

        /// <summary>
        /// Returns the first column whose Name matches by IsSameAs, or null when none does.
        /// </summary>
        public Column<TRequest, T> Find(string name)
        {
            return All.FirstOrDefault(a => a.Name.IsSameAs(name));
        }

        ConcurrentDictionary<string, PropertyInfo> Available;
        public PropertyInfo Get(string name)
        {
            // The lookup uses the lowercased name, so "Title" is looked up as "title".
            name = name.ToLowerInvariant();
            if (Available.ContainsKey(name)) return Available.Get(name);
            return null;
        }

        /// <summary>
        /// When T has no such property no column is made, and Add then returns null without
        /// changing All.
        /// </summary>
        Column<TRequest, T> CreateInstance(string name, string label)
        {
            var p = Get(name);
            if (p == null) return null;
            return new Column<TRequest, T>(Table.ItemConfiguration, name, label, p);
        }
        public Column<TRequest, T> Add(string name, string label)
        {
            var c = CreateInstance(name, label);
            if (c != null) All.Add(c);
            return c;
        }
        public Column<TRequest, T> AddImageColumn(string label, Func<T, string> imageUrlGetter)
            => AddImageColumn(label, 100, imageUrlGetter);
        /// <summary>
        /// Adds no filter. An empty URL leaves the cell empty, and a non-empty one becomes a div
        /// with the URL as its background image. The short overload uses width 100.
        /// </summary>
        public Column<TRequest, T> AddImageColumn(string label, int imageWidth, Func<T, string> imageUrlGetter)
        {
            var c = new Column<TRequest, T>(Table.ItemConfiguration, label, item =>
            {
                var url = imageUrlGetter(item);
                if (url.IsEmpty()) return string.Empty;
                return $"<div class=\"column-image\" style=\"background-image:url('{url}');\"></div>";
            }) { Width = imageWidth };

            All.Add(c);

            return c;
        }


        public Column<TRequest, T> AddIconColumn(Func<T, string> iconGetter) => AddIconColumn("Icon", iconGetter);
        /// <summary>
        /// The getter's result completes the icon class name, so "star" gives "fa fa-star".
        /// </summary>
        public Column<TRequest, T> AddIconColumn(string label, Func<T, string> iconGetter)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, item
                    => $"<i class=\"fa fa-{iconGetter(item)}\"></i>");

            All.Add(col);

            return col;
        }

        /// <summary>
        /// The filter uses the same getter, so filtering matches the text shown in the cell.
        /// </summary>
        public Column<TRequest, T> Add(string label, Func<T, string> valueGetter)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, valueGetter);

            All.Add(col);

            Table.Add(new TextFilter<T>(label, valueGetter));

            return col;
        }

        public Column<TRequest, T> Add(string label, Func<T, DateTime> valueGetter) => Add(label, valueGetter, false);
        /// <summary>
        /// The cell shows DashedDate, or DashedDateTime when includeTime is set, at font size 10.
        /// The DateFilter works on the raw DateTime, not on the formatted text.
        /// </summary>
        public Column<TRequest, T> Add(string label, Func<T, DateTime> valueGetter, bool includeTime)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, i => includeTime ? valueGetter(i).DashedDateTime() : valueGetter(i).DashedDate()).SetFontSize(10);

            All.Add(col);

            Table.Add(new DateFilter<T>(label, valueGetter));

            return col;
        }

        /// <summary>
        /// The cell shows the number as text, while the IntegerFilter compares the raw int.
        /// </summary>
        public Column<TRequest, T> Add(string label, Func<T, int> valueGetter)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, i => valueGetter(i).ToString());

            All.Add(col);

            Table.Add(new IntegerFilter<T>(label, valueGetter));

            return col;
        }

        /// <summary>
        /// double.ToString follows the current culture, so the decimal separator shown can differ
        /// from server to server; the filter uses the raw value.
        /// </summary>
        public Column<TRequest, T> Add(string label, Func<T, double> valueGetter)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, i => valueGetter(i).ToString());

            All.Add(col);

            Table.Add(new DoubleFilter<T>(label, valueGetter));

            return col;
        }

        /// <summary>
        /// The cell shows ToLabel of the enum value, and the EnumFilter works on the value itself.
        /// </summary>
        public Column<TRequest, T> Add<TEnum>(string label, Func<T, TEnum> valueGetter) where TEnum : Enum
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, i => valueGetter(i).ToLabel());

            All.Add(col);

            Table.Add(new EnumFilter<T, TEnum>(label, valueGetter));

            return col;
        }
        /// <summary>
        /// The cell shows trueValue or falseValue, which are "Yes" and "No" in the short overload;
        /// the filter works on the bool.
        /// </summary>
        public Column<TRequest, T> Add(string label, Func<T, bool> valueGetter, string trueValue, string falseValue)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, i => valueGetter(i) ? trueValue : falseValue);

            All.Add(col);

            Table.Add(new BooleanFilter<T>(label, valueGetter));

            return col;
        }
        public Column<TRequest, T> Add(string label, Func<T, bool> valueGetter)
            => Add(label, valueGetter, "Yes", "No");

        private ConcurrentDictionary<string, PropertyInfo> AvailableGetter()
        {
            return typeof(T).PublicProperties();
        }

        /// <summary>
        /// Writes one header cell per column, in list order, inside thead.
        /// </summary>
        public StringBuilder ToHtml(TRequest req)
        {
            var cols = new StringBuilder("<thead><tr>");
            foreach (var c in All) cols.Append(c.ToHtml(req));
            cols.Append("</tr></thead>");

            return cols;
        }

        public Column<TRequest, T> AddToggleButton(System.Action<T, bool> updateHandler, Func<T, bool> statusGetter) =>
            AddToggleButton("Toggle", updateHandler, statusGetter);
        public Column<TRequest, T> AddToggleButton(string label, System.Action<T, bool> updateHandler, Func<T, bool> statusGetter) =>
            AddToggleButton(label, updateHandler, statusGetter, true);
        /// <summary>
        /// Builds a non-value column rendered through the Toggle action. The template's SPID, ID,
        /// CHECKED, VARS and ICON placeholders are filled in by Toggle.ToHtml. The column goes to
        /// the front unless insertToTop is false, and a BooleanFilter on the status getter is
        /// added.
        /// </summary>
        public Column<TRequest, T> AddToggleButton(string label, System.Action<T, bool> updateHandler, Func<T, bool> statusGetter, bool insertToTop)
        {
            Table.Tab.View.EnableToggle();
            var TableToggler = Table.Tab.View.FindAction(typeof(Toggle<TRequest>));

            var col = new Column<TRequest, T>(Table.ItemConfiguration, TableToggler)
            {
                IsValue = false,
                NonValueTemplate = @"<a class=""button"" data-toggle-button data-spid=""{SPID}"" data-id=""{ID}"" data-checked=""{CHECKED}"" data-vars=""{VARS}""><i class=""fa fa-{ICON}""></i></a>",
                ToggleStatusHandler = statusGetter,
                Label = label,
                ToggleHandler = updateHandler
            };

            // Set after the initializer because the lambda refers to col itself; Cell prefers this
            // delegate over Action.ToHtml.
            col.ToHtmlAction = item => Toggle<TRequest>.ToHtml(col, item);

            if (insertToTop) All.Insert(0, col);
            else All.Add(col);


            Table.Add(new BooleanFilter<T>(label, col.ToggleStatusHandler));

            return col;
        }

        public Column<TRequest, T> AddExternalLinkButton(Func<T, string> urlGetter) => AddExternalLinkButton("Link", urlGetter);
        /// <summary>
        /// An empty URL leaves the cell empty; the text filter matches against the URL itself.
        /// </summary>
        public Column<TRequest, T> AddExternalLinkButton(string label, Func<T, string> urlGetter)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, label, item =>
            {
                var url = urlGetter(item);
                if (url.IsEmpty()) return string.Empty;
                return ActionBase<TRequest>.GetExternalLinkButton(url);
            });

            All.Add(col);

            Table.Add(new TextFilter<T>(label, urlGetter));

            return col;
        }
        /// <summary>
        /// Adds no filter. A null id or one below 1 leaves the cell empty, and otherwise the page
        /// is looked up through the website's Pages API on each render and linked by its Slug.
        /// </summary>
        public Column<TRequest, T> AddLinkToPageButton(Func<T, int?> pageIdGetter)
        {
            var col = new Column<TRequest, T>(Table.ItemConfiguration, "Page", item =>
            {
                var pageId = pageIdGetter(item);
                if (!pageId.HasValue) return string.Empty;

                if (pageId < 1) return string.Empty;

                if(Table.Tab.View.WEBSITE.PagesAPI().Pages.Get(pageId.Value, out var page))
                {
                    return ActionBase<TRequest>.GetExternalLinkButton(page.Slug);
                }
                else return string.Empty;
            });

            All.Add(col);

            return col;
        }
        /// <summary>
        /// A null action adds nothing and returns null.
        /// </summary>
        public Column<TRequest, T> Add(Action<TRequest> action)
        {
            if (action == null) return null;
            var col = new Column<TRequest, T>(Table.ItemConfiguration, action);

            All.Add(col);

            return col;
        }

        /// <summary>
        /// List.Insert throws ArgumentOutOfRangeException when index is negative or above the
        /// column count.
        /// </summary>
        public Column<TRequest, T> Insert(int index, Action<TRequest> action)
        {
            if (action == null) return null;
            var col = new Column<TRequest, T>(Table.ItemConfiguration, action);

            All.Insert(index, col);

            return col;
        }

        public Column<TRequest, T> AddAction<TAction>() where TAction : ActionBase<TRequest> => AddAction(typeof(TAction));
        /// <summary>
        /// Reuses the view's action of this type, or has the view create it, before adding its
        /// column.
        /// </summary>
        public Column<TRequest, T> AddAction(Type actionType)
            => Add(Table.Tab.View.GetOrCreateAction(actionType));
        public Column<TRequest, T> AddAction(Action<TRequest> action)
            => Add(action);


    }
}
