/*
 * Builds a content element describing a data table and its client options. Each column has a
 * label, an optional width and a delegate that turns a row item into a content element. Rows are
 * not stored: reading Rows wraps every item in a DataTableRow, and reading a row's Columns calls
 * every column delegate for that row. Values are therefore computed while serializing and reflect
 * the items at that moment. DataTableOptions maps its settings to lower-case JSON keys and leaves
 * out values that are not set.
 */
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Content
{
    public class DataTable<T> : ContentElement where T : OfItem
    {
        /// <summary>
        /// Kept out of JSON; items reach output only through Rows.
        /// </summary>
        [JsonIgnore]
        public T[] Items { get; }
        public List<DataTableColumn> Columns { get; set; } = new List<DataTableColumn>();
        public DataTableOptions Options { get; set; } = new DataTableOptions();
        
        /// <summary>
        /// The type string passed to the base constructor is fixed, whatever T is.
        /// </summary>
        public DataTable(T[] items) : base(type: "Selmelio.Module.Pages3.Content.DataTable")
        {
            Items = items;
        }

        /// <summary>
        /// Rebuilt on every read, so each access creates new row objects and calls the value
        /// delegates again.
        /// </summary>
        public DataTableRow[] Rows
        {
            get { return Items.Select(i => new DataTableRow(this, i)).ToArray(); }
        }

        public class DataTableColumn
        {
            /// <summary>
            /// Wraps the string result in a Div, so both constructors end up with the same
            /// element-producing delegate.
            /// </summary>
            public DataTableColumn(string label, Func<T, string> valueGetter, int? width = null) : this(label, (i) => new Div(valueGetter(i)), width)
            {
            }

            public DataTableColumn(string label, Func<T, ContentElement> valueGetter, int? width = null)
            {
                Label = label;
                GetValue = valueGetter;
                Width = width;
            }

            public string Label { get; set; }
            public int? Width { get; set; }

            [JsonIgnore]
            public Func<T, ContentElement> GetValue { get; }
        }

        public class DataTableRow : Selmelio.Core.iSerializable
        {
            [JsonIgnore]
            DataTable<T> Table { get; }
            [JsonIgnore]
            T Item { get; }

            public DataTableRow(DataTable<T> table, T item)
            {
                Table = table;
                Item = item;
                // Id and Type are taken from the item when the row is built, and Type comes from
                // GetSpid.
                Id = item.Id;
                Type = item.GetSpid();
            }

            public string Type { get; set; }
            public int Id { get; set; }

            /// <summary>
            /// Built in column order, so the n-th value lines up with the n-th entry of the table's
            /// Columns.
            /// </summary>
            public DataTableRowColumn[] Columns
            {
                get { return Table.Columns.Select(i => new DataTableRowColumn(Item, i)).ToArray(); }
            }
        }

        public class DataTableRowColumn : Selmelio.Core.iSerializable
        {
            public DataTableRowColumn(T item, DataTableColumn column)
            {
                Value = column.GetValue(item);
            }

            public ContentElement Value { get; set; }
        }
    }

    public class DataTableOptions
    {
        /// <summary>
        /// DefaultValueHandling.Ignore drops each of these options while it is null, which lets the
        /// client's own defaults apply.
        /// </summary>
        [JsonProperty("autoWidth", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? AutoWidth { get; set; }
        [JsonProperty("paging", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? Paging { get; set; }
        [JsonProperty("scrollX", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? ScrollX { get; set; }
        [JsonProperty("scrollY", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? ScrollY { get; set; }
        /// <summary>
        /// Computed from OrderBys on each read; with no setter, it cannot be filled from JSON.
        /// </summary>
        [JsonProperty("order", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string[]> Order
        {
            get
            {
                return OrderByGetter();
            }
        }
        [JsonProperty("pageLength", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? PageLength { get; set; }
       
        /// <summary>
        /// Returns null for a missing or empty list so that the key is left out. Otherwise it gives
        /// one entry per sort in the order added; for example, AddOrderBy(2, true) then
        /// AddOrderBy(0, false) gives [["2","desc"],["0","asc"]].
        /// </summary>
        List<string[]> OrderByGetter()
        {
            if (OrderBys == null) return null;
            if (OrderBys.Count == 0) return null;
            var items = new List<string[]>();
            foreach (var orderBy in OrderBys)
            {
                items.Add(orderBy.ToJsonValue());
            }
            
            return items;
        }

        [JsonIgnore]
        public List<OrderBy> OrderBys { get; set; }

        [JsonIgnore]
        public int? OrderByColumnIndex { get; set; }
        
        [JsonIgnore]
        public bool? IsDescending { get; set; }
        
        [JsonProperty("ordering", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? Ordering { get; set; }
        [JsonProperty("dom", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Dom { get; set; }
        [JsonProperty("keys", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? Keys { get; set; }
        /// <summary>
        /// Creates the list on first use and then appends, so repeated calls add further sorts
        /// rather than replacing the first.
        /// </summary>
        public DataTableOptions AddOrderBy(int columnIndex, bool isDescending)
        {
            if (OrderBys == null)
                OrderBys = new List<OrderBy>();
            OrderBys.Add(new OrderBy(columnIndex, isDescending));
            return this;
        }

        /// <summary>
        /// Starts as true, which differs from the bool? default of null, so "searching": true is
        /// written unless the value is set to null.
        /// </summary>
        [JsonProperty("searching", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? Searching { get; set; } = true;

        /// <summary>
        /// The sort values live in the two properties, not in the list's contents, and ToJsonValue
        /// builds the output pair.
        /// </summary>
        public class OrderBy : List<string>
        {
            public OrderBy() { }
            public OrderBy(int columnIndex, bool isDescending)
            {
                ColumnIndex = columnIndex;
                IsDescending = isDescending;
            }

            public int ColumnIndex { get; set; }
            public bool IsDescending { get; set; }

            /// <summary>
            /// The index is written as a string, so column 3 descending becomes ["3","desc"].
            /// </summary>
            public string[] ToJsonValue()
            {
                var items = new List<string>()
                {
                    ColumnIndex.ToString()
                };
                if (IsDescending) items.Add("desc");
                else items.Add("asc");
                return items.ToArray();
            }
        }
    }
}
