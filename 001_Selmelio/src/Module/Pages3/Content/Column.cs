/*
 * Defines the column model for generic grids. A Column<T> holds a label, a display type, a style
 * and delegates that read values from a row item, and each fluent setter returns the same column
 * so calls can be chained. ToCell turns one item into a cell, and subclasses override it to
 * produce button, link or custom cells. GetAdditionalLinks merges fixed link columns with link
 * columns that registered generators produce per item, and turns both into cells for that item.
 * The non-generic Column is the property-name model used by the older column classes.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Content
{
    public class Column<T> where T : class
    {
        public string Type { get; set; }
        /// <summary>
        /// Both constructors set this to true, and nothing here sets it to false.
        /// </summary>
        public bool IsDynamic { get; set; }

        [JsonIgnore]
        public Element Style { get; } = new Element();

        /// <summary>
        /// Private and kept out of JSON; only the resulting cells reach output, through
        /// GetAdditionalLinks.
        /// </summary>
        [JsonIgnore]
        List<Func<T, IEnumerable<Column<T>>>> AdditionalLinkGenerators { get; set; } = new List<Func<T, IEnumerable<Column<T>>>>();
        /// <summary>
        /// Serialized as a list of columns, unlike the generators.
        /// </summary>
        public List<Column<T>> AdditionalLinks { get; set; } = new List<Column<T>>();

        public Column()
        {
            Type = "Text";
            IsDynamic = true;
        } 

        public Column(string label, Func<T, string> valueGetter)
        {
            Type = "Text";
            IsDynamic = true;
            Label = label;
            ValueGetter = valueGetter;
        }

        public string Label { get; set; }

        public string Property { get; set; }
        public bool IsLinksInline { get; set; }
        double _Width;
        /// <summary>
        /// Keeps the numeric width and the style's integer width in step; the conversion goes
        /// through the ToInteger extension.
        /// </summary>
        public double Width { get { return _Width; } set { _Width = value; Style.Width = value.ToInteger(); } }

        [JsonIgnore]
        public Func<T, string> HelpObjectIdGetter { get; set; }

        /// <summary>
        /// Derived from Style on each read, so chained style setters show up in serialized output.
        /// </summary>
        public string Css
        {
            get { return Style.ToCss(); }
        }

        [JsonIgnore]
        Func<T, string> ValueGetter { get; }

        /// <summary>
        /// Calling this on a column built without a value getter calls a null delegate, since the
        /// parameterless constructor leaves ValueGetter null.
        /// </summary>
        public string GetValue(T item)
        {
            return ValueGetter(item);
        }

        /// <summary>
        /// Sets only Style.Width, so the Width property keeps its earlier value while Css and
        /// IsFlex see the new one.
        /// </summary>
        public Column<T> SetWidth(int width)
        {
            Style.Width = width;
            return this;
        }

        /// <summary>
        /// Generators add up; each call adds one more and replaces none of the earlier ones.
        /// </summary>
        public Column<T> WithLinks(Func<T, IEnumerable<Column<T>>> linksGetter)
        {
            if (AdditionalLinkGenerators == null) AdditionalLinkGenerators = new List<Func<T, IEnumerable<Column<T>>>>();
            AdditionalLinkGenerators.Add(linksGetter);
            return this;
        }

        public Column<T> LinksInline()
        {
            IsLinksInline = true;
            return this;
        }

        [JsonIgnore]
        public Func<T, string> ToggleContentGetter { get; set; }
        /// <summary>
        /// Stores the content delegate and registers a generator that yields one link column for
        /// every item. That column has the label "View Details", the text linkLabel, the fixed id
        /// "0", and a button with a data-toggle-content-button attribute.
        /// </summary>
        public Column<T> WithToggleContent(string linkLabel, Func<T, string> contentGetter)
        {
            ToggleContentGetter = contentGetter;

            return WithLinks((i) =>
            {
                return new List<Column<T>>()
                {
                    new ActionLinkColumn<T>(new Button().WithLabel(linkLabel).WithAttribute("data-toggle-content-button", "true"), "View Details", (x)=> linkLabel, (x)=>"0"),
                };
            });
        }

        /// <summary>
        /// Fixed links are shared by every row, unlike generated ones.
        /// </summary>
        public Column<T> AddLink(Column<T> link)
        {
            if (AdditionalLinks == null) AdditionalLinks = new List<Column<T>>();
            AdditionalLinks.Add(link);
            return this;
        }

        public Column<T> SetFontSize(int fontSize)
        {
            Style.FontSize = fontSize;
            return this;
        }

        public Column<T> SetFontColor(string color)
        {
            Style.FontColor = color;
            return this;
        }

        public Column<T> LeftTextAlignment()
        {
            Style.HorizontalAlignment = HorizontalAlignments.Left;
            return this;
        }

        public Column<T> RightTextAlignment()
        {
            Style.HorizontalAlignment = HorizontalAlignments.Right;
            return this;
        }

        public bool IsOrderBy { get; set; }
        public bool IsDescending { get; set; }

        /// <summary>
        /// Only records the sort on the column; nothing here reorders anything.
        /// </summary>
        public Column<T> OrderBy(bool isDescending)
        {
            IsOrderBy = true;
            IsDescending = isDescending;
            return this;
        }

        /// <summary>
        /// A style width of zero marks the column as flexible. For example, the Text constructor
        /// without SetWidth gives a flexible column, while ActionButtonColumn's width of 60 makes
        /// it fixed.
        /// </summary>
        public bool IsFlex => Style.Width == 0;

        public virtual Cell<T> ToCell(T item)
        {
            return new TextCell<T>(this, item);
        }

        /// <summary>
        /// Builds the cells in two passes: fixed links first, then generated ones in registration
        /// order. Fixed links skip null columns and null cells but are not checked with IsValid.
        /// Generated links skip null columns, any column failing IsValid (such as an
        /// ActionLinkColumn with a Hidden button), and null cells (such as ActionLinkColumn rows
        /// that are not displayable).
        /// </summary>
        public Cell<T>[] GetAdditionalLinks(T item)
        {
            var links = new List<Cell<T>>();
            if (AdditionalLinks != null)
            {
                links.AddRange(AdditionalLinks.Where(i => i != null).Select(i => i.ToCell(item)).Where(i => i != null));
            }
            if (AdditionalLinkGenerators != null)
            {
                foreach (var linkGenerator in AdditionalLinkGenerators.Where(i => i != null))
                {
                    foreach (var link in linkGenerator(item).Where(i => i != null && i.IsValid()))
                    {
                        var linkCell = link.ToCell(item);
                        if (linkCell != null) links.Add(linkCell);
                    }
                }
            }
            return links.ToArray();
        }

        public ColumnFilter<T> Filter { get; set; }
        
        public Column<T> WithSelectFilter(Func<T, string> valueGetter)
        {
            return WithFilter(new ColumnFilter<T>(FilterTypes.Select, valueGetter));
        }

        public Column<T> WithSelectFilter(Func<T, string> valueGetter, string defaultValue)
        {
            return WithFilter(new ColumnFilter<T>(FilterTypes.Select, valueGetter, defaultValue));
        }

        public Column<T> WithTextFilter(Func<T, string> valueGetter)
        {
            return WithFilter(new ColumnFilter<T>(FilterTypes.Text, valueGetter));
        }

        /// <summary>
        /// Replaces any earlier filter, so only the last filter call on a column takes effect.
        /// </summary>
        public Column<T> WithFilter(ColumnFilter<T> filter)
        {
            Filter = filter;
            return this;
        }

        public Column<T> WithHelp(Func<T, string> helpObjectIdGetter)
        {
            HelpObjectIdGetter = helpObjectIdGetter;
            return this;
        }

        [JsonIgnore]
        public Dictionary<string, Func<T, string>> CellAttributes { get; set; }

        /// <summary>
        /// Setting the same key again replaces its getter rather than adding a second one.
        /// </summary>
        public Column<T> WithCellAttributes(string key, Func<T, string> valueGetter)
        {
            if (CellAttributes == null) CellAttributes = new Dictionary<string, Func<T, string>>();
            CellAttributes[key] = valueGetter;
            return this;
        }

        public virtual bool IsValid()
        {
            return true;
        }
    }

    /// <summary>
    /// Property-name column used by the older classes; Type defaults to "Text" and IsDynamic stays
    /// false unless set.
    /// </summary>
    public class Column : iSerializable
    {
        public string Type { get; set; } = "Text";

        [JsonIgnore]
        public Element Style { get; } = new Element();

        public Column()
        {
        }

        /// <summary>
        /// Uses the property name as the label too, so Column("Name") gets the label "Name".
        /// </summary>
        public Column(string property) : this(property, property) { }

        public Column(string label, string property)
        {
            Label = label;
            Property = property;
        }

        public string Label { get; set; }
        public string Property { get; set; }
        public bool IsDynamic { get; set; }

        public string Css
        {
            get { return Style.ToCss(); }
        }

        public Column SetWidth(int width)
        {
            Style.Width = width;
            return this;
        }

        public Column SetFontSize(int fontSize)
        {
            Style.FontSize = fontSize;
            return this;
        }

        public Column LeftTextAlignment()
        {
            Style.HorizontalAlignment = HorizontalAlignments.Left;
            return this;
        }

        public bool IsFlex => Style.Width == 0;

        public virtual bool IsValid()
        {
            return true;
        }
    }
}
