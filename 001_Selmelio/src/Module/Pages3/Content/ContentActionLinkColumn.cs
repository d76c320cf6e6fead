/*
 * Builds a link column where each row supplies its own button through a delegate. The cell turns
 * that button into a link, labels it with the row's text and tags it with the row's id. Text, id
 * and button are all computed once, when the cell is built, so only plain values reach the
 * serialized cell.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ContentActionLinkColumn<T> : Column<T> where T : class
    {
        public ContentActionLinkColumn() { }

        /// <summary>
        /// Has no visibility delegate, so every row produces a cell.
        /// </summary>
        public ContentActionLinkColumn(Func<T, Button> buttonGetter, string label, Func<T, string> textGetter, Func<T, string> idGetter)
        {
            Label = label;
            ButtonGetter = buttonGetter;
            Type = "ContentActionLink";
            TextGetter = textGetter;
            IdGetter = idGetter;
        }

        [JsonIgnore]
        Func<T, string> TextGetter { get; set; }

        [JsonIgnore]
        Func<T, string> IdGetter { get; set; }
        
        [JsonIgnore]
        public Func<T, Button> ButtonGetter { get; }

        public string DisplayableProperty { get; set; }

        public string GetText(T item)
        {
            return TextGetter(item);
        }

        public string GetId(T item)
        {
            return IdGetter(item);
        }

        public override Cell<T> ToCell(T item)
        {
            return new ContentButtonLinkCell<T>(this, item);
        }

        /// <summary>
        /// Valid whenever a button delegate exists, even if that delegate returns null for some
        /// rows.
        /// </summary>
        public override bool IsValid()
        {
            return ButtonGetter != null;
        }
    }

    public class ContentButtonLinkCell<T> : Cell<T> where T : class
    {
        public ContentButtonLinkCell() { }

        public ContentButtonLinkCell(ContentActionLinkColumn<T> column, T item) : base(column, item)
        {
            Text = column.GetText(item);
            Id = column.GetId(item);
            // A null button from the delegate leaves Button null. Otherwise the button is
            // converted to link type, labelled with Text and tagged with Id, in that order.
            Button = column.ButtonGetter(item)?.AsType(ButtonTypes.Link).WithLabel(Text).WithItemId(Id);
        }

        public string Text { get; set; }
        public string Id { get; set; }
        public Button Button { get; set; }
    }
}
