/*
 * Table-style input field that lets users tick rows of items. At construction each item becomes an
 * Item whose Id comes from the id getter and whose Values hold one HTML cell per column, built by
 * that column's getters. The columns, items, paging options and scrolling flag are written as JSON
 * properties. The selection methods only set IsChecked on matching Items. The static ReceiveValue
 * parses the posted JSON array of Selected entries back into ids and per-row value dictionaries.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using Selmelio.Core;
using Selmelio.Module.Pages3.Content;

namespace Selmelio.Module.Do.Fields
{
    public class TableSelectionField<T> : TableSelectionField
    {
        public class Column : iSerializable
        {
            public Column() { }
            /// <summary>
            /// Wraps the single-value getter in an array so that every column renders through the
            /// same path.
            /// </summary>
            public Column(string label, Func<T, string> valueGetter)
            {
                Label = label;
                ValueGetters = i => new string[] { valueGetter(i) };
            }
            public Column(string label, Func<T, string[]> valueGetters)
            {
                Label = label;
                ValueGetters = valueGetters;
            }
            private Func<T, string[]> ValueGetters { get; set; }

            /// <summary>
            /// Drops values that IsEmpty reports as empty, wraps each remaining one in a div and
            /// concatenates them. For example, getters returning "a", "" and "b" give
            /// &lt;div&gt;a&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;, and no remaining values give an
            /// empty string.
            /// </summary>
            internal string GetValue(T item)
            {
                return ValueGetters( item )
                    .Where( i => i.IsEmpty() == false )
                    .Select( i => $"<div>{i}</div>" ).Join( "" );
                
            }
            
            public string Label { get; set; }
        }

        public class TextInputColumn : Column
        {
            public TextInputColumn() { }

            /// <summary>
            /// The current value and the variable name are HTML-encoded, and data-input carries the
            /// variable name on the rendered input.
            /// </summary>
            public TextInputColumn(string label, string variable, Func<T, string> valueGetter) : base(label, i => 
                $"<input type=\"text\" value=\"{ WebUtility.HtmlEncode( valueGetter(i) ) }\" data-input=\"{ WebUtility.HtmlEncode( variable ) }\" />")
            {
            }
        }
        public class NumberInputColumn : Column
        {
            public NumberInputColumn() { }
            public NumberInputColumn(string label, string variable, Func<T, int> valueGetter) 
                : this(label, variable, i => valueGetter(i).ToDouble())
            { }

            /// <summary>
            /// The number is interpolated without encoding, while the variable name is
            /// HTML-encoded.
            /// </summary>
            public NumberInputColumn(string label, string variable, Func<T, double> valueGetter) : base(label, i => 
                $"<input type=\"number\" value=\"{ valueGetter(i) }\" data-input=\"{ WebUtility.HtmlEncode( variable ) }\" />")
            {
            }
        }
        public class ImageColumn : Column
        {
            public ImageColumn() { }
            public ImageColumn(string label, Func<T, string> imageUrlGetter) : base(label, i => 
                $"<img src=\"{ WebUtility.HtmlEncode( imageUrlGetter(i) ) }\" />")
            {
            }
        }
        public class SelectorColumn : Column
        {
            public class Option
            {
                public string Label { get; set; }
                public string Value { get; set; }
            }
            public SelectorColumn() { }
            public SelectorColumn(string label, string variable, Func<T, Option[]> optionsGetter, Func<T, string> valueGetter) : base(label, i =>
                GetSelector(i, variable, optionsGetter, valueGetter)
            ) {}

            /// <summary>
            /// Returns an empty string when there are no options, which GetValue then drops,
            /// leaving the cell empty. Otherwise every option is encoded, and each option whose
            /// Value equals the current value by exact string comparison gets the selected
            /// attribute. A current value matching no option therefore leaves none selected.
            /// </summary>
            private static string GetSelector( T item, string variable, Func<T, Option[]> optionsGetter, Func<T, string> valueGetter )
            {
                var options = optionsGetter( item );
                if( options.Length == 0 ) return String.Empty;
		        var SelectedValue = valueGetter( item );
		        var html = new StringBuilder( "<select data-input=\"" + WebUtility.HtmlEncode( variable ) + "\">");
		        foreach( var option in optionsGetter( item ) )
		        {
			        if( option.Value == SelectedValue )
			        {
				        html.Append($"<option value=\"{ WebUtility.HtmlEncode( option.Value ) }\" selected>{ WebUtility.HtmlEncode( option.Label ) }</option>");
			        }
			        else
			        {
				        html.Append($"<option value=\"{ WebUtility.HtmlEncode( option.Value ) }\">{ WebUtility.HtmlEncode( option.Label ) }</option>");
			        }
		        }
		        return html.Append("</select>").ToString();
            }
        }
        
        
        [JsonProperty("dataTableOptions")]
        public DataTableOptions DataTableOptions { get; set; } = new DataTableOptions { Paging = false };
        public TableSelectionField() { }
        /// <summary>
        /// Chains to the main constructor first, so Items already exist when the preselected ids
        /// are checked.
        /// </summary>
        public TableSelectionField(string variable, IEnumerable<T> items, Func<T, string> idGetter, Column[] columns, string[] preSelectedIds) : this( variable, items, idGetter, columns )
        {
            WithCurrentValue(preSelectedIds);
        }
        public TableSelectionField(string variable, IEnumerable<T> items, Func<T, string> idGetter, Column[] columns)
        {
            IsRequired = false;
            Variable = variable;
            // GetId and TableColumns are assigned before Items is built, because ItemsGetter calls
            // GetId and GetValues reads TableColumns.
            GetId = idGetter;
            TableColumns = columns;
            // Items is a snapshot: cell HTML is rendered now, so later changes to the source items
            // or to TableColumns do not appear in it.
            Items = ItemsGetter(items);
            SetCustomType("tableSelection");
        }

        public TableSelectionField<T> WithCurrentValue(IEnumerable<int> ids)
        {
            return WithCurrentValue(ids.Select(i => i.ToString()));
        }
        /// <summary>
        /// Only sets IsChecked and never clears it, so earlier selections stay. Ids are compared
        /// exactly with each Item's string Id.
        /// </summary>
        public TableSelectionField<T> WithCurrentValue(IEnumerable<string> ids)
        {
            foreach (var item in Items)
            {
                if( ids.Contains(item.Id) )
                {
                    item.IsChecked = true;
                }
            }
            return this;
        }

        internal Func<T, string> GetId { get; }
        /// <summary>
        /// Keeps the source order, and an item whose id repeats another still gets its own row.
        /// </summary>
        private Item[] ItemsGetter(IEnumerable<T> items)
        {
            var r = new List<Item>();
            foreach (var item in items)
            {
                r.Add(new Item
                {
                    Id = GetId(item),
                    Values = GetValues(item)
                });
            }
            return r.ToArray();
        }

        private string[] GetValues(T item)
        {
            var r = new List<string>();
            foreach (var column in TableColumns)
            {
                r.Add( column.GetValue(item) );
            }
            return r.ToArray();
        }

        [JsonProperty("tableColumns")]
        public Column[] TableColumns { get; set; }

        public TableSelectionField<T> Select( IEnumerable<string> ids )
        {
            foreach( var item in Items )
            {
                if( ids.Contains( item.Id ) )
                    item.IsChecked = true;
            }
            return this;
        } 
        /// <summary>
        /// Maps items through the same id getter used to build Items, so the ids line up.
        /// </summary>
        public TableSelectionField<T> Select( IEnumerable<T> items )
        {
            return this.Select( items.Select( i => GetId( i ) ) );
        } 
        /// <summary>
        /// Integers are turned into strings with ToString, so 42 matches an Item whose Id is "42".
        /// </summary>
        public TableSelectionField<T> Select( IEnumerable<int> ids )
        {
            return this.Select( ids.Select( i => i.ToString() ) );
        }

        public TableSelectionField<T> SelectAll()
        {
            foreach (var item in Items)
            {
                item.IsChecked = true;
            }
            return this;
        }

        public TableSelectionField<T> WithScrolling()
        {
            IsScrollingEnabled = true;
            return this;
        }

        public TableSelectionField<T> WithoutScrolling()
        {
            IsScrollingEnabled = false;
            return this;
        }
    }

    public abstract class TableSelectionField : InputField
    {
        [JsonProperty("items")]
        public Item[] Items { get; set; }

        [JsonProperty("isScrollingEnabled")]
        public bool IsScrollingEnabled { get; set; } = true;
        protected TableSelectionField() { }

        /// <summary>
        /// Fails with a message when the key is missing, the value is empty, the JSON yields null
        /// or an empty array, or parsing throws. For example, [{"Id":"7","Values":{"qty":"2"}}]
        /// gives one Selected with Id "7" and one value entry, while "[]" returns false with "no
        /// items were selected".
        /// </summary>
        public static bool ReceiveValue(Dictionary<string, string> post, string variable, out Selected[] selections, out string errorMessage)
        {
            if (post.TryGetValue(variable, out var value) == false)
            {
                errorMessage = $"the key [{ variable }] was not in the post collection";
                selections = null;
                return false;
            }
            if( value.IsEmpty() )
            {
                errorMessage = "No items were selected.";
                selections = null;
                return false;
            }
            try
            {
                selections = JsonConvert.DeserializeObject<Selected[]>(value);
                // The literal JSON null deserializes without error to null, so it is checked
                // separately from the parse exception.
                if( selections == null )
                {
                    errorMessage = "failed to deserialize post value";
                    return false;
                }
                if( selections.Length == 0 )
                {
                    errorMessage = "no items were selected";
                    return false;
                }
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = $"failed to serialize post value because { e.Message }";
                selections = null;
                return false;
            }
        }

        public class Selected : iSerializable
        {
            public string Id { get; set; }
            public Dictionary<string, string> Values { get; set; }
        }

        public class Item : iSerializable
        {
            public string Id { get; set; }
            public bool IsChecked { get; set; }
            public string[] Values { get; set; }
        }
    }
}
