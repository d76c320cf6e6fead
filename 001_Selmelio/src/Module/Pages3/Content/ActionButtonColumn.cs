/*
 * Builds a grid column that shows one shared action button on every row, and turns each row item
 * into a cell holding that row's id, a show/hide flag and an icon. The column holds delegates for
 * the id and for visibility. ActionButtonCell calls them once when it is built, so the cell keeps
 * plain values, while the delegates are kept out of JSON.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ActionButtonColumn<T> : Column<T> where T : class
    {
        public ActionButtonColumn() { }

        /// <summary>
        /// Without a visibility delegate, every row counts as displayable.
        /// </summary>
        public ActionButtonColumn(Button button, Func<T, string> idGetter) : this(button, idGetter,
            (T i) => { return true; }) { }

        public ActionButtonColumn(Button button, Func<T, string> idGetter, Func<T, bool> isDisplayableGetter)
        {
            Label = button?.Label;
            Button = button;
            Type = "Button";
            // Goes through the Width setter, so Style.Width is set to 60 as well.
            Width = 60;
            IdGetter = idGetter;
            IsDisplayable = isDisplayableGetter;
        }

        public Button Button { get; set; }

        [JsonIgnore]
        Func<T, string> IdGetter { get; }
        [JsonIgnore]
        public Func<T, bool> IsDisplayable { get; }

        public string GetId(T item)
        {
            return IdGetter(item);
        }

        /// <summary>
        /// Virtual so subclasses can pick an icon per row; the base returns the shared button's
        /// icon, or null when there is no button.
        /// </summary>
        protected virtual string GetIcon(T item)
        {
            return Button?.Icon;
        }

        /// <summary>
        /// Unlike the link column, a row that is not displayable still gets a cell, and the cell's
        /// IsDisplayable flag carries the decision.
        /// </summary>
        public override Cell<T> ToCell(T item)
        {
            return new ActionButtonCell<T>(this, item, GetIcon(item));
        }

        /// <summary>
        /// A column with no button, or with a Hidden button, fails this check, and
        /// GetAdditionalLinks uses it to drop generated links.
        /// </summary>
        public override bool IsValid()
        {
            return Button != null && Button.Type != ButtonTypes.Hidden;
        }
    }

    public class ActionButtonCell<T> : Cell<T> where T : class
    {
        public ActionButtonCell() { }

        public ActionButtonCell(ActionButtonColumn<T> column, T item, string icon) : base(column, item)
        {
            Id = column.GetId(item);
            IsDisplayable = column.IsDisplayable(item);
            Icon = icon;
        }

        public string Id { get; set; }
        public bool IsDisplayable { get; set; }
        public string Icon { get; set; }
    }
}
