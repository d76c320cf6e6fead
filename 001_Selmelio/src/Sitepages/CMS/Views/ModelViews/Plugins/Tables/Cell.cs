/*
 * Renders a table's body as HTML. Rows wraps each item in a Row, each Row pairs itself with every
 * column of its table through RowCells, and each Cell writes one td. Before a row is written, Rows
 * runs every callback in OnRow, such as the colour setter added by WithRowColor. It also caps
 * output at Maximum, where 0 means no cap. Cell values come from the column's getter, and any
 * exception there becomes an empty string.
 */
using Selmelio;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;




namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    /// <summary>
    /// Pairs one row with one column and stores no value, so its content is worked out again each
    /// time it is read.
    /// </summary>
    public class Cell<TRequest, T> where TRequest : class, iWebsiteRequest where T : class
    {
        Row<TRequest, T> Row { get; }
        Column<TRequest, T> Column { get; }

        public Cell(Row<TRequest, T> row, Column<TRequest, T> column)
        {
            Row = row;
            Column = column;
        }
        /// <summary>
        /// Every read runs the column getter again: ToHtml and RowCells.Has each cost one getter
        /// call per cell.
        /// </summary>
        public string Value => ValueGetter();

        /// <summary>
        /// Catching everything keeps one failing item from breaking the whole table; a throwing
        /// getter renders as an empty cell.
        /// </summary>
        private string ValueGetter()
        {
            try
            {
                return Column.GetValue(Row.Item).OrDefault(string.Empty);
            }catch
            {
                return string.Empty;
            }

        }

        

        public StringBuilder ToHtml()
        {
            // The td tag is left open so each branch below can add its own data attribute before
            // closing it with ">".
            var sb = new StringBuilder($"<td {Column.GetAttributes()}");
            if (!Column.Class.IsEmpty()) sb.Append($" class=\"{Column.Class}\"");

            // For value columns the id placeholder is replaced across the whole built cell, Before
            // and After included, with the row item's id.
            if (Column.IsValue) return sb.Append(" data-field=\"" + Column.Name + "\">").Append(Column.Before).Append(Value).Append(Column.After).Append("</td>").ReplacePlaceholder("id", Row.Table.ItemConfiguration.GetId(Row.Item));
            else
            {
            

                // Non-value columns pick their renderer in this order: a ToHtmlAction delegate,
                // then the Action's own ToHtml with NonValueTemplate, then NonValueTemplate filled
                // with the id, name, spid and tab values.
                if (Column.ToHtmlAction != null)
                {
                    // The delegate's output is appended as it is, with no placeholder replacement.
                    return sb.Append(" data-td-action=\"" + Column.Action.Key + "\">" + Column.ToHtmlAction(Row.Item) + "</td>");
                }
                else if (Column.Action != null)
                {
                    return sb.Append(" data-td-action=\"").Append(Column.Action.Key).Append("\">").Append(Column.Action.ToHtml(Column.NonValueTemplate, Row)).Append("</td>");
                }
                else return sb.Append(">" + Column.NonValueTemplate.ReplacePlaceholders(new Dictionary<string, string>() { { "id", Row.Table.ItemConfiguration.GetId(Row.Item) }, { "name", Row.Table.ItemConfiguration.GetName(Row.Item) }, { "spid", Row.Table.ItemConfiguration.GetSpid(Row.Item) }, { "tab",Row.TabName } }) + "</td>");
            }
        }

    }
    /// <summary>
    /// Holds the cells of one row, built lazily on the first read of All.
    /// </summary>
    public class RowCells<TRequest, T> where TRequest : class, iWebsiteRequest where T : class
    {
        Row<TRequest, T> Row { get; }
        public RowCells(Row<TRequest, T> row)
        {
            Row = row;

            // The debug check runs inside the lazy factory, so it is made on first access and not
            // at construction. The timed path turns the cells into a list, but the untimed path
            // keeps a deferred Select, so every pass over All creates new Cell objects.
            _All = ApplicationExtensions.GetLazy(() => Row.Table.IsDebugEnabled ? AllGetterTimed() : AllGetter());
        }
        Lazy<IEnumerable<Cell<TRequest, T>>> _All { get; }

        public IEnumerable<Cell<TRequest, T>> All => _All.Value;
        private IEnumerable<Cell<TRequest, T>> AllGetter() => Row.Table.Columns.All.Select(col => new Cell<TRequest, T>(Row, col));
        private IEnumerable<Cell<TRequest, T>> AllGetterTimed()
        {
            IEnumerable<Cell<TRequest, T>> items = null;
            // ToList makes the cells inside the timed delegate, so the measured time covers their
            // creation.
            ActionExtensions.TimeOf(() => { items = AllGetter().ToList(); }, Row.Table.Logger.Important, "Rows.Cells.AllGetter()");
            return items;
        }

        public StringBuilder ToHtml()
        {
            var list = new StringBuilder();
            foreach (var cell in All) list.Append(cell.ToHtml());
            return list;
        }

        /// <summary>
        /// True when any cell's current Value matches the search terms; each test runs that
        /// column's getter.
        /// </summary>
        public bool Has(List<string> search) => All.Any(c => c.Value.Has(search));
    }


    /// <summary>
    /// Id is read once at construction, while Spid and Name call the item configuration on every
    /// access.
    /// </summary>
    public class Row<TRequest, T> : iRow<T> where TRequest : class, iWebsiteRequest where T : class
    {
        public ObjectTable<TRequest, T> Table { get; }
        private ItemConfiguration<T> ItemConfiguration => Table.ItemConfiguration;
        public T Item { get; }
        public string Id { get; }

        /// <summary>
        /// OnRow callbacks change this style before the row is rendered, and ToStyleTag writes the
        /// result into the tr tag.
        /// </summary>
        public HtmlStyles.Element Style { get; } = new HtmlStyles.Element("tr-");

        public Row(ObjectTable<TRequest, T> table, T item)
        {
            Table = table;
            Item = item;
            Id = ItemConfiguration.GetId(item);

            // Cells is created last because RowCells keeps this row and later reads its Table and
            // Item.
            Cells = new RowCells<TRequest, T>(this);
        }

        public string TabName => Table.Tab.Name;
        public string Spid => ItemConfiguration.GetSpid(Item);
        public string Name => ItemConfiguration.GetName(Item);

        public RowCells<TRequest, T> Cells { get;  }

        /// <summary>
        /// Same as the plain overload but adds the search result's relevance score as
        /// data-relevance.
        /// </summary>
        public StringBuilder ToHtml(ObjectTable<TRequest,T>.SearchResultItem result) => new StringBuilder($"<tr data-spid=\"{Table.ItemConfiguration.GetSpid(Item)}\" data-id=\"{Id}\" " +
            $"data-relevance=\"{result.RelevanceScore.Score}\" " +
            $"{Style.ToStyleTag()}>{Cells.ToHtml()}</tr>");
        public StringBuilder ToHtml() => new StringBuilder($"<tr data-spid=\"{Table.ItemConfiguration.GetSpid(Item)}\" data-id=\"{Id}\" {Style.ToStyleTag()}>{Cells.ToHtml()}</tr>");
    }
    public class Rows<TRequest, T> where TRequest : class, iWebsiteRequest where T : class
    {
        public ObjectTable<TRequest, T> Table { get; }

        /// <summary>
        /// Zero turns the cap off; a negative value makes LINQ Take return nothing, so no rows are
        /// rendered.
        /// </summary>
        public int Maximum { get; set; } = Tables.Table.Hooks.DefaultMaximumRows;
        /// <summary>
        /// ConcurrentBag keeps no insertion order, so callbacks must not depend on running in a set
        /// order.
        /// </summary>
        public ConcurrentBag<System.Action<Row<TRequest, T>>> OnRow { get; } = new ConcurrentBag<System.Action<Row<TRequest, T>>>();

        public Rows(ObjectTable<TRequest, T> table)
        {
            Table = table;
            Maximum = Tables.Table.Hooks.DefaultMaximumRows;
        }

        /// <summary>
        /// Deferred: a Row is built only as the sequence is enumerated.
        /// </summary>
        public IEnumerable<Row<TRequest, T>> ToRows(IEnumerable<T> items) => items.Select(item => new Row<TRequest, T>(Table, item));

        public StringBuilder ToHtml(IEnumerable<T> items) => ToHtml(ToRows(items));
        public StringBuilder ToHtml(TRequest req, IEnumerable<T> items) => ToHtml(items.Select(item => new Row<TRequest, T>(Table, item)));
        /// <summary>
        /// Results are rendered in the order given; each result carries the Row it renders.
        /// </summary>
        public string ToHtml(ObjectTable<TRequest,T>.SearchResultItem[] items)
        {
            var list = new StringBuilder();
            if(!OnRow.Any())
            {
                foreach (var row in Take(items)) list.Append(row.Row.ToHtml(row));
            }
            else
            {
                foreach (var row in Take(items))
                {
                    // Callbacks run before the row's HTML is built, so the style changes they make
                    // appear in its tr.
                    InvokeOnRow(row.Row);
                    list.Append(row.Row.ToHtml(row));
                }
            }

            return list.ToString();
        }
        /// <summary>
        /// With Maximum 50 and 120 results the first 50 are kept; with Maximum 0 all 120 are.
        /// </summary>
        private ObjectTable<TRequest,T>.SearchResultItem[] Take(ObjectTable<TRequest, T>.SearchResultItem[] items)
        {
            if (Maximum == 0) return items;
            return items.Take(Maximum).ToArray();
        }
        private IEnumerable<Row<TRequest, T>> Take(IEnumerable<Row<TRequest, T>> items)
        {
            if (Maximum == 0) return items;
            return items.Take(Maximum);
        }

        public StringBuilder ToHtml(IEnumerable<Row<TRequest, T>> items)
        {
            var list = new StringBuilder();

            if (!OnRow.Any())
            {
                foreach (var row in Take(items)) list.Append(row.ToHtml());
            }
            else
            {
                foreach (var row in Take(items))
                {
                    InvokeOnRow(row);
                    list.Append(row.ToHtml());
                }
            }

            return list;
        }

        private void InvokeOnRow(Row<TRequest, T> row)
        {
            foreach (var action in OnRow) action(row);
        }

        /// <summary>
        /// Both getters run for each rendered row; the method returns the same Rows so calls can be
        /// chained.
        /// </summary>
        public Rows<TRequest, T> WithRowColor(Func<T, string> foreground, Func<T, string> background)
        {
            OnRow.Add(row =>{
                row.Style.FontColor = foreground(row.Item);
                row.Style.BackgroundColor = background(row.Item);
            });

            return this;
        }
    }
}
