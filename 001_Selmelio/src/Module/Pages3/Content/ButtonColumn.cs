/*
 * Builds a column where each row supplies its own button through a delegate, unlike
 * ActionButtonColumn's single shared button. ButtonCell calls the id, visibility and button
 * delegates for one item when it is created and copies the button's icon, so the serialized cell
 * holds values rather than delegates.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    /// <summary>
    /// Does not override IsValid, so it keeps the base result of true even when buttonGetter is
    /// null.
    /// </summary>
    public class ButtonColumn<T> : Column<T> where T : class
    {
        public ButtonColumn() { }

        /// <summary>
        /// Defaults visibility so that every row is displayable.
        /// </summary>
        public ButtonColumn(string label, Func<T, Button> buttonGetter, Func<T, string> idGetter) : this(label, buttonGetter, idGetter,
            (T i) => { return true; }) { }

        public ButtonColumn(string label, Func<T, Button> buttonGetter, Func<T, string> idGetter, Func<T, bool> isDisplayableGetter)
        {
            Label = label;
            ButtonGetter = buttonGetter;
            Type = "Button";
            Width = 60;
            IdGetter = idGetter;
            IsDisplayable = isDisplayableGetter;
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
        /// Every row gets a cell, and the cell's IsDisplayable flag carries visibility.
        /// </summary>
        public override Cell<T> ToCell(T item)
        {
            return new ButtonCell<T>(this, item);
        }
    }

    public class ButtonCell<T> : Cell<T> where T : class
    {
        public ButtonCell() { }

        public ButtonCell(ButtonColumn<T> column, T item) : base(column, item)
        {
            Id = column.GetId(item);
            IsDisplayable = column.IsDisplayable(item);
            Button = column.ButtonGetter(item);
            // A row whose delegate returns no button gets a null icon rather than an error.
            Icon = Button?.Icon;
        }

        public string Id { get; set; }
        public bool IsDisplayable { get; set; }
        public string Icon { get; set; }
        public Button Button { get; set; }
    }
}
