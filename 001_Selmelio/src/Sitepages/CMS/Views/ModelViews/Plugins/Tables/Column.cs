/*
 * Describes table columns for a CMS list view over items of type T. A column is one of three
 * kinds: a property value read by reflection, an action button rendered from a template, or a
 * value from a supplied function. All styling goes through one Style object per column, whose
 * fluent setters return the column so calls can be chained. ToHtml renders only the header cell,
 * and GetAttributes supplies the cell attributes. iItemColumns builds toggle columns that go first
 * and register a matching boolean filter on the table, and a page link column that goes last.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Style = Selmelio.Sitepages.CMS.HtmlStyles.Element;
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    /// <summary>
    /// The constructor chosen sets the column kind: a property column reads its value through
    /// PropertyInfo, an action column has IsValue false and shows NonValueTemplate instead of a
    /// value, and a getter column uses the function it is given.
    /// </summary>
    public class Column<TRequest, T>: iColumn<TRequest>
        where TRequest: class, iWebsiteRequest
        where T: class
    {
        /// <summary>
        /// Only "id", EditAction and DeleteAction get a fixed 50; any other name gets 0, which
        /// HeaderStyleTag treats as no width, so such a header carries no style attribute.
        /// </summary>
        public static int DetectWidthFrom(string name)
        {
            if (name == "id" || name == EditAction || name == DeleteAction) return 50;

            return 0;
        }
        public const string EditAction = "_edit";
        public const string DeleteAction = "_delete";
        public Column(ItemConfiguration<T> itemConfiguration, string name, string label, PropertyInfo propertyInfo)
        {
            this.ItemConfiguration = itemConfiguration;
            Name= name;
            Label= label;
            PropertyInfo= propertyInfo;
            Action= null;
            // Values are read through the property given here and turned into text by
            // Converters.ToString.
            GetValue= DefaultValueGetter;
            Width = DetectWidthFrom(name);
        }
        public Column(ItemConfiguration<T> itemConfiguration, Action<TRequest> action)
        {
            this.ItemConfiguration = itemConfiguration;
            Action = action;
            Label = action.Label;
            Name = Label;
            // The "action" and "icon" placeholders are filled once, here, and the result is stored
            // as a string on the column.
            NonValueTemplate = action.ButtonTemplate
                .ReplacePlaceholder("action", action.Key)
                .ReplacePlaceholder("icon", action.Icon);
            IsValue= false;
            PropertyInfo = null;
            GetValue = DefaultValueGetter;
            Width = 50;
        }
        public Column(ItemConfiguration<T> itemConfiguration, string label, Func<T, string> valueGetter)
        {
            this.ItemConfiguration = itemConfiguration;
            Label = label;
            // Name copies the label, so two getter columns with the same label also share a name.
            Name = Label;
            IsValue = true;
            PropertyInfo = null;
            GetValue = valueGetter;
            Width = 50;
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public Action<TRequest>? Action { get; set; }
        public PropertyInfo? PropertyInfo { get; }
        public string Before { get; set; } = "";
        public string After { get; set; } = "";
        public bool IsValue { get; set; } = true;
        public string Class { get; set; } = string.Empty;
        public string NonValueTemplate { get; set; } = "";
        public string HelperHtml { get; set; } = string.Empty;
        /// <summary>
        /// Created once per column and never replaced; every fluent setter below changes this
        /// object and returns the column, so calls such as SetWidth(120).Bold() can be chained.
        /// </summary>
        public Style Style { get; } = new Style("col-");
        
        /// <summary>
        /// Width lives on Style, so the header width and the cell style tag read the same value.
        /// </summary>
        public int Width
        {
            get { return Style.Width; }
            set { Style.Width= value; }
        }
        public Column<TRequest, T> SetWidth(int width)
        {
            Width= width;
            return this;
        }

        public Column<TRequest, T> SetFontSize(int fontSize)
        {
            Style.FontSize= fontSize;
            return this;
        }
        public Column<TRequest, T> SetFontColor(string color)
        {
            Style.FontColor= color;
            return this;
        }
        public Column<TRequest, T> SetBackgroundColor(string color)
        {
            Style.BackgroundColor= color;
            return this;
        }
        public Column<TRequest, T> Bold()
        {
            Style.IsBold = true;
            return this;
        }
        public Column<TRequest, T> Italic()
        {
            Style.IsItalic = true;
            return this;
        }
        public Column<TRequest, T> LeftTextAlignment()
        {
            Style.HorizontalAlignment = HtmlStyles.HorizontalAlignments.Left;
            return this;
        }
        public Column<TRequest, T> TopVerticalAligntment()
        {
            Style.VerticalAlignment = HtmlStyles.VerticalAlignments.Top;
            return this;
        }
        /// <summary>
        /// Only Width feeds the header style: Width 50 gives ' style="width:50px"', and Width 0
        /// gives an empty string.
        /// </summary>
        private string HeaderStyleTag()
        {
            var l = new List<string>();
            if (Width > 0) l.Add($"width:{Width}px");

            if (!l.Any()) return string.Empty;
            return new StringBuilder($" style=\"{l.Join(";")}\"").ToString();
        }
        public Column<TRequest, T> SetTabIndex(int? tabIndex)
        {
            Style.TabIndex = tabIndex;
            return this;
        }
        /// <summary>
        /// The tag is computed on the first call and then cached, so style setters called after the
        /// first GetAttributes call no longer change it; set styling before rendering.
        /// </summary>
        private string CellStyleTag()
        {
            if (_CellStyleTag != null) return _CellStyleTag;
            return _CellStyleTag = Style.ToStyleTag();
        }
        private string? _CellStyleTag;
        /// <summary>
        /// Appends valign (the lower-cased alignment name) and tabindex after the cached style tag,
        /// each only when its value is set.
        /// </summary>
        internal string GetAttributes()
        {
            var sb = new StringBuilder(CellStyleTag());
            if (Style.VerticalAlignment != null) sb.Append($" valign=\"{Style.VerticalAlignment.Value.ToName().ToLower()}\"");
            if (Style.TabIndex != null) sb.Append($" tabindex=\"{Style.TabIndex}\"");
            return sb.ToString();
        }
        /// <summary>
        /// Builds just the header cell: the label inside a th that carries the width style.
        /// </summary>
        public StringBuilder ToHtml(TRequest req)
        {
            var sb = new StringBuilder("<th");
            sb.Append(HeaderStyleTag()).Append(">");
            sb.Append(Label);
            sb.Append("</th>");
            return sb;
        }

        /// <summary>
        /// The getter constructor replaces this with its own function; the other constructors set
        /// DefaultValueGetter.
        /// </summary>
        public Func<T, string> GetValue { get; set; }
        private string DefaultValueGetter(T item)
        {
            return Converters.ToString(PropertyInfo.GetValue(item));
        }
        
        public Func<T, string>? ToHtmlAction { get; set; }

        /// <summary>
        /// The toggle column builder below sets both handlers: the status function tells whether an
        /// item is on, and the handler applies a new status.
        /// </summary>
        public Func<T, bool> ToggleStatusHandler { get; set; }
        public System.Action<T, bool> ToggleHandler { get; set; }

        public ItemConfiguration<T> ItemConfiguration { get; }

        public bool IsOrderBy { get; set; }
        public bool IsDescending { get; set; }
        /// <summary>
        /// Marks this column as the sort key; isDescending defaults to false, so OrderBy() sorts
        /// ascending.
        /// </summary>
        public Column<TRequest, T> OrderBy(bool isDescending= false)
        {
            IsOrderBy= true;
            IsDescending = isDescending;
            return this;
        }
    }
    

    /// <summary>
    /// Column builders for OfItem tables: toggle columns are inserted first and each one adds a
    /// boolean filter to the table, while the page link column is appended last.
    /// </summary>
    public class iItemColumns<TRequest, T>: Columns<TRequest, T>
        where TRequest: class, iWebsiteRequest
        where T: OfItem
    {

        public iItemColumns(Table<TRequest, T> table): base(table)
        {

        }

        public Column<TRequest, T> AddToggleButton(iOfItemsCategoryXrefs<T> itemsCategory)
        {
            return AddIncludeToggleButton(itemsCategory);
        }
        public Column<TRequest, T> AddIncludeToggleButton(iOfItemsCategoryXrefs<T> itemsCategory)
        {
            return AddToggleButton("Include?", itemsCategory);
        }
        public Column<TRequest, T> AddToggleButton(Func<iOfItemsCategoryXrefs<T>> itemsCategoryGetter)
        {
            return AddIncludeToggleButton(itemsCategoryGetter);
        }
        /// <summary>
        /// The getter is invoked once, when the column is added, so the category it returns stays
        /// fixed for the column.
        /// </summary>
        public Column<TRequest, T> AddIncludeToggleButton(Func<iOfItemsCategoryXrefs<T>> itemsCategoryGetter)
        {
            return AddToggleButton("Include?", itemsCategoryGetter.Invoke());
        }

        public Column<TRequest, T> AddIncludeToggleButton(string label, iOfItemsCategoryXrefs<T> itemsCategory)
        {
            // Toggling is enabled on the view before the Toggle action is looked up; that action
            // supplies the column's base label, template and width.
            Table.Tab.View.EnableToggle();
            var baseAction = Table.Tab.View.FindAction(typeof(ModelViews.Actions.Toggle<TRequest>));
            // The initializer overrides the label and template that the action constructor took
            // from the action.
            var c = new Column<TRequest, T>(Table.ItemConfiguration, baseAction)
            {
                IsValue = false,
                NonValueTemplate = "<a class=\"button\" data-toggle-button data-spid=\"{SPID}\" data-id=\"{ID}\" data-checked=\"{CHECKED}\" data-vars=\"{VARS}\"><i class=\"fa fa-{ICON}\"></i></a>",
                ToggleStatusHandler = item => {
                    return itemsCategory.Contains(item.Id);
                },
                Label = label,
                ToggleHandler = (item, status) => {
                    // A true status adds the item to the category and false removes it; the
                    // message from Remove is discarded.
                    if (status) itemsCategory.Add(item);
                    else itemsCategory.Remove(item, out var msg);
                }
            };
            // Assigned after construction because the lambda needs the column c itself.
            c.ToHtmlAction = item => {
                return ModelViews.Actions.Toggle<TRequest>.ToHtml<T>(c, item);
            };
            // Inserted at index 0, so the toggle is the first column; a second toggle added later
            // goes in front of it.
            this.All.Insert(0, c);

            // The filter uses the same status function as the column, so filtering by this label
            // matches what the column shows.
            Table.Add(new BooleanFilter<T>(label, c.ToggleStatusHandler));
            return c;
        }

        public Column<TRequest, T> AddToggleButton(string label, iOfItemsCategoryXrefs<T> itemsCategory)
        {
            return AddIncludeToggleButton(label, itemsCategory);
        }
        public Column<TRequest, T> AddToggleButton(Func<Database.Collections.OfItems<T>> masterGetter)
        {
            return AddToggleButton("Enabled?", masterGetter);
        }
        public Column<TRequest, T> AddToggleButton(string label, Func<Database.Collections.OfItems<T>> masterGetter)
        {
            // Each toggle writes IsEnabled and calls OnUpdate on the collection, and masterGetter
            // is invoked on every toggle. The status shown is item.IsEnabled.
            return AddToggleButton(label, (item, newStatus) => {
                item.IsEnabled = newStatus;
                masterGetter.Invoke().OnUpdate(item);
            }, item => item.IsEnabled);
        }
        public Column<TRequest, T> AddToggleButton(Func<iOfItemsCategory<T>> itemsCategory)
        {
            // Enabled state for a category is toggled through its Master collection, which is
            // fetched again on each toggle.
            return AddToggleButton(() => itemsCategory.Invoke().Master);
        }
        public Column<TRequest, T> AddToggleButton(string label, Func<iOfItemsCategory<T>> itemsCategory)
        {
            return AddToggleButton(label, () => itemsCategory.Invoke().Master);
        }
        public Column<TRequest, T> AddLinkToPageButton<TWOfItem>(Func<TWOfItem, int> pageIdGetter) where TWOfItem: OfItem
        {
            // Items that are not TWOfItem render an empty cell.
            var col = new Column<TRequest, T>(Table.ItemConfiguration, "Page", titem => {
                var witem = titem as TWOfItem;
                if (witem == null) return string.Empty;
                var pageId = pageIdGetter(witem);
                // A page id below 1, or an id for which Get returns no page, falls back to the
                // publish button. For example, pageId 0 offers publishing, while an existing page
                // shows a link to its slug.
                if (pageId < 1) return ModelViews.Actions.PublishPage<TRequest>
                        .GetPublishPageButton(Table.Tab.View, witem.GetSpid(), witem.Id);
                var page = Module.Pages3.APIExtensions.PagesAPI(Table.Tab.View.WEBSITE).Pages.Get(pageId);
                if (page == null) return ModelViews.Actions.PublishPage<TRequest>
                        .GetPublishPageButton(Table.Tab.View, witem.GetSpid(), witem.Id);
                return ActionBase<TRequest>
                            .GetExternalLinkButton(page.Slug);
            });
            this.All.Add(col);
            // The page publishing feature is enabled on the view whenever this column is added.
            Table.Tab.View.EnablePagePublishing();

            return col;
        }
    }
}
