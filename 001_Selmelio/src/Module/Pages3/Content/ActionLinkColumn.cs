/*
 * Builds a link column in which each row becomes a ButtonLinkCell, with its text and id read
 * through delegates. The column's button is converted to link form once, at construction. Rows
 * that fail the visibility delegate produce no cell at all, and GetAdditionalLinks drops those
 * nulls.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ActionLinkColumn<T> : Column<T> where T : class
    {
        public ActionLinkColumn() { }

        /// <summary>
        /// Defaults visibility to true for every row.
        /// </summary>
        public ActionLinkColumn(Button button, string label, Func<T, string> textGetter, Func<T, string> idGetter) : this(button, label, textGetter, idGetter,
            (T i) => { return true; }) { }

        public ActionLinkColumn(Button button, string label, Func<T, string> textGetter, Func<T, string> idGetter, Func<T, bool> isDisplayableGetter)
        {
            Label = label;
            // A null button stays null, which makes IsValid return false.
            Button = button?.AsType(ButtonTypes.Link);
            Type = "Link";
            TextGetter = textGetter;
            IdGetter = idGetter;
            IsDisplayableGetter = isDisplayableGetter;
        }

        [JsonIgnore]
        Func<T, string> TextGetter { get; set; }

        [JsonIgnore]
        Func<T, string> IdGetter { get; set; }

        [JsonIgnore]
        Func<T, bool> IsDisplayableGetter { get; set; }

        public Button Button { get; set; }
        public string DisplayableProperty { get; set; }

        public string GetText(T item)
        {
            return TextGetter(item);
        }

        public string GetId(T item)
        {
            return IdGetter(item);
        }

        /// <summary>
        /// A null delegate, which the parameterless constructor leaves behind, counts as
        /// displayable.
        /// </summary>
        public bool IsDisplayable(T item)
        {
            if (IsDisplayableGetter == null) return true;
            return IsDisplayableGetter(item);
        }

        public override Cell<T> ToCell(T item)
        {
            // Returning null instead of a cell is how hidden rows vanish from a row's link list.
            if (!IsDisplayable(item)) return null;
            return new ButtonLinkCell<T>(this, item);
        }

        public override bool IsValid()
        {
            return Button != null && Button.Type != ButtonTypes.Hidden;
        }
    }

    public class ButtonLinkCell<T> : Cell<T> where T : class
    {
        public ButtonLinkCell() { }

        /// <summary>
        /// Text and id are read once here, so later changes to the item do not show in the cell.
        /// </summary>
        public ButtonLinkCell(ActionLinkColumn<T> column, T item) : base(column, item)
        {
            Text = column.GetText(item);
            Id = column.GetId(item);
        }

        public string Text { get; set; }
        public string Id { get; set; }
    }
}
