/*
 * Builds a column of per-row buttons shown as "ContentButton" cells, where each cell calls the id,
 * visibility and button delegates for one item when it is created. Unlike ButtonColumn, it copies
 * no icon and is valid only when a button delegate is present.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ContentButtonColumn<T> : Column<T> where T : class
    {
        public ContentButtonColumn() { }

        /// <summary>
        /// Visibility defaults to true for every row.
        /// </summary>
        public ContentButtonColumn(string label, Func<T, Button> buttonGetter, Func<T, string> idGetter) : this(label, buttonGetter, idGetter,
            (T i) => { return true; }) { }

        public ContentButtonColumn(string label, Func<T, Button> buttonGetter, Func<T, string> idGetter, Func<T, bool> isDisplayableGetter)
        {
            Label = label;
            Type = "ContentButton";
            // Writes the style directly, so Css and IsFlex see a width of 60 while the Width
            // property stays 0.
            Style.Width = 60;
            IsDisplayable = isDisplayableGetter;
            ButtonGetter = buttonGetter;
            IdGetter = idGetter;
        }

        [JsonIgnore]
        public Func<T, Button> ButtonGetter { get; }
        [JsonIgnore]
        Func<T, string> IdGetter { get; }
        [JsonIgnore]
        public Func<T, bool> IsDisplayable { get; }

        public string GetId(T item)
        {
            return IdGetter(item);
        }

        /// <summary>
        /// Rows that are not displayable still get a cell, and its IsDisplayable flag records the
        /// result.
        /// </summary>
        public override Cell<T> ToCell(T item)
        {
            return new ContentButtonCell<T>(this, item);
        }

        public override bool IsValid()
        {
            return ButtonGetter != null;
        }
    }

    public class ContentButtonCell<T> : Cell<T> where T : class
    {
        public ContentButtonCell() { }

        public ContentButtonCell(ContentButtonColumn<T> column, T item) : base(column, item)
        {
            Id = column.GetId(item);
            IsDisplayable = column.IsDisplayable(item);
            // The button is stored just as the delegate returns it, null included.
            Button = column.ButtonGetter(item);
        }

        public string Id { get; set; }
        public bool IsDisplayable { get; set; }
        public Button Button { get; set; }
    }
}
