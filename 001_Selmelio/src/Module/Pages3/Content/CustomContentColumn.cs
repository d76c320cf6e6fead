/*
 * Lets a column show arbitrary content objects per row, each naming the script plugin that should
 * draw it. CustomContent records its concrete type name when constructed. CustomContentCell calls
 * the id, visibility and content delegates for one item, so the serialized cell holds the content
 * object together with its plugin name.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public abstract class CustomContent : iSerializable
    {
        /// <summary>
        /// GetType returns the runtime subclass, so a subclass named ChartContent gets
        /// "ChartContent" with no further code.
        /// </summary>
        protected CustomContent()
        {
            JavascriptPlugin = GetType().Name;
        }

        /// <summary>
        /// The setter is protected, so subclasses may replace the name.
        /// </summary>
        public string JavascriptPlugin { get; protected set; }
    }

    public class CustomContentColumn<T> : Column<T> where T : class
    {
        public CustomContentColumn() { }

        /// <summary>
        /// Defaults visibility to true.
        /// </summary>
        public CustomContentColumn(string label, Func<T, CustomContent> contentGetter, Func<T, string> idGetter) : this(label, contentGetter, idGetter,
            (T i) => { return true; }) { }

        public CustomContentColumn(string label, Func<T, CustomContent> contentGetter, Func<T, string> idGetter, Func<T, bool> isDisplayableGetter)
        {
            Label = label;
            Type = "CustomContent";
            IsDisplayable = isDisplayableGetter;
            ContentGetter = contentGetter;
            IdGetter = idGetter;
        }

        [JsonIgnore]
        public Func<T, CustomContent> ContentGetter { get; }
        [JsonIgnore]
        Func<T, string> IdGetter { get; }
        [JsonIgnore]
        public Func<T, bool> IsDisplayable { get; }

        public string GetId(T item)
        {
            return IdGetter(item);
        }

        public override Cell<T> ToCell(T item)
        {
            return new CustomContentCell<T>(this, item);
        }

        /// <summary>
        /// Valid only when a content delegate exists.
        /// </summary>
        public override bool IsValid()
        {
            return ContentGetter != null;
        }
    }

    public class CustomContentCell<T> : Cell<T> where T : class
    {
        public CustomContentCell() { }

        public CustomContentCell(CustomContentColumn<T> column, T item) : base(column, item)
        {
            Id = column.GetId(item);
            IsDisplayable = column.IsDisplayable(item);
            // Stored just as returned, so null content stays null in the cell.
            Content = column.ContentGetter(item);
        }

        public string Id { get; set; }
        public bool IsDisplayable { get; set; }
        public CustomContent Content { get; set; }
    }
}
