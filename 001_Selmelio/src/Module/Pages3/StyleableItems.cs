/*
 * Gives page items a per-screen-size editing model: body and vertical alignment are stored under a
 * base key plus _medium and _small variants, and each smaller size falls back to the next larger
 * one. An advanced styling toggle switches on full per-media-query CSS. AddTo drives editor setup:
 * it puts the toggle on the first tab, then adds alignment and body fields to the large, medium
 * and small tabs, and adds CSS fields only when the toggle is on. Each field is made to exist with
 * the expected type and label before a tab references it, and the collection class routes editor
 * CSS requests to the matching item.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Sitepages.CMS;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Base for items whose body and vertical alignment support is fixed by the subclass at
    /// construction; a disabled feature never gets editor fields.
    /// </summary>
    public abstract class StyleableItem : OfItem
    {
        #region Shared Keys
        /// <summary>
        /// A suffix is appended to a base key to form a per-size key, so body becomes body_medium
        /// and body_small, while the large size uses the bare base key.
        /// </summary>
        private const string LargeKeySuffix = "_large";
        private const string MediumKeySuffix = "_medium";
        private const string SmallKeySuffix = "_small";
        public const string AdvancedStylingModeKey = "advancedstylingmode";
        private const string AdvancedStylingModeFieldLabel = "Advanced Styling Mode";
        private const string AdvancedStylingModeFieldOptions = "On,Off";
        #endregion Shared Keys

        /// <summary>
        /// The CSS helper is built lazily because its lambda reads the abstract selectors, and
        /// reading them here would run subclass overrides before the subclass constructor body has
        /// run. It is given the css_ prefix and both selectors.
        /// </summary>
        public StyleableItem(DatastoreItem item, bool isBodyEnabled, bool isVerticalAlignmentEnabled)
            : base(item)
        {
            IsBodyEnabled = isBodyEnabled;
            IsVerticalAlignmentEnabled = isVerticalAlignmentEnabled;
            _CssProperties = ApplicationExtensions.GetLazy(() => new OfDatastoreItemCssMediaQueries(this, "css_", ContainerSelector, TextSelector));
        }

        #region Container & Text
        public abstract string ContainerSelector { get; }
        public abstract string TextSelector { get; }
        #endregion

        #region Advanced Styling
        public bool IsBodyEnabled { get; }
        public bool IsVerticalAlignmentEnabled { get; }
        public bool IsAdvancedStylingModeEnabled => Data.Get<bool>(AdvancedStylingModeKey);
        #region Required Fields

        /// <summary>
        /// Makes a stored field match the given definition. If the field cannot be got or created,
        /// the method returns and discards the error. Type is always synced, while the reload flag,
        /// label and options are synced only when a non-null value is passed, and a value is
        /// written only when it differs from the stored one.
        /// </summary>
        private void EnsureFieldCreated(string key, string type, string? label, string? options, bool? reloadOnChange)
        {
            if (!DatastoreItem.Fields().GetOrCreate(key, out var field, out var error))
            {
                return;
            }

            if (field.Field.Type != type)
            {
                field.Field.Type = type;
            }

            if (reloadOnChange.HasValue
                && field.Field.ReloadTabOnChange != reloadOnChange)
            {
                field.Field.ReloadTabOnChange = reloadOnChange.Value;
            }

            if (label != null && field.Field.Label != label)
            {
                field.Field.Label = label;
            }

            if (options != null && field.Field.Options.Value != options)
            {
                field.Field.Options.Value = options;
            }
        }

        private void EnsureAdvancedStylingModeFieldCreated()
        {
            // Reload on change is set to true because AddTo reads the stored toggle to decide
            // whether to add the CSS fields.
            EnsureFieldCreated(AdvancedStylingModeKey, "toggle", AdvancedStylingModeFieldLabel, AdvancedStylingModeFieldOptions, true);
        }
        public void AddAdvancedStylingModeFieldTo(EditorTab editorTab)
        {
            // The field must exist before the tab references it by key.
            EnsureAdvancedStylingModeFieldCreated();
            editorTab.AddFields(DatastoreItem.Spid, Id, AdvancedStylingModeKey);
        }

        #endregion Required Fields
        #endregion Advanced Styling



        #region Body
        private const string BodyLabel = "Body";
        private const string BodyKey = "body";
        private const string BodyMediumKey = BodyKey + MediumKeySuffix;
        private const string BodySmallKey = BodyKey + SmallKeySuffix;



        public string Body
        {
            // Null-forgiving: the large body gets no fallback, unlike the medium and small
            // variants.
            get => Data.Get(BodyKey)!;
        }

        /// <summary>
        /// OrDefault supplies the next larger size, so an unset small body resolves through
        /// BodyMedium and then Body.
        /// </summary>
        public string BodyMedium => Data.Get(BodyMediumKey).OrDefault(() => Body);
        public string BodySmall => Data.Get(BodySmallKey).OrDefault(() => BodyMedium);
        /// <summary>
        /// Emits all three variants at once, each in a div marked data-large, data-medium or
        /// data-small.
        /// </summary>
        public string BodyElements => $"<div data-large>{Body}</div><div data-medium>{BodyMedium}</div><div data-small>{BodySmall}</div>";



        public void AddBodyFieldsTo(Editor editor)
        {
            // A subclass that disabled body at construction gets no body fields.
            if (IsBodyEnabled == false)
            {
                return;
            }
            EnsureBodyFieldsCreated();

            editor.Tabs.LargeScreens.AddField(DatastoreItem.Spid, Id, BodyKey);
            editor.Tabs.MediumScreens.AddField(DatastoreItem.Spid, Id, BodyMediumKey);
            editor.Tabs.SmallScreens.AddField(DatastoreItem.Spid, Id, BodySmallKey);
        }
        private void EnsureBodyFieldsCreated()
        {
            EnsureFieldCreated(BodyKey, "html", BodyLabel, null, null);
            EnsureFieldCreated(BodyMediumKey, "html", BodyLabel, null, null);
            EnsureFieldCreated(BodySmallKey, "html", BodyLabel, null, null);
        }
        #endregion Body



        #region VerticalAlignment
        private const string VerticalAlignmentKey = "verticalalignment";
        private const string VerticalAlignmentMediumKey = VerticalAlignmentKey + MediumKeySuffix;
        private const string VerticalAlignmentSmallKey = VerticalAlignmentKey + SmallKeySuffix;
        private const string VerticalAlignmentLabel = "Vertical Alignment";



        /// <summary>
        /// Example: with nothing stored, large is middle and medium and small cascade to middle;
        /// storing top only under the _small key gives middle, middle, top.
        /// </summary>
        public string VerticalAlignmentLarge => Data.Get(VerticalAlignmentKey).OrDefault("middle");
        public string VerticalAlignmentMedium => Data.Get(VerticalAlignmentMediumKey).OrDefault(() => VerticalAlignmentLarge);
        public string VerticalAlignmentSmall => Data.Get(VerticalAlignmentSmallKey).OrDefault(() => VerticalAlignmentMedium);


        public void AddVerticalAlignmentFieldsTo(Editor editor)
        {
            if (IsVerticalAlignmentEnabled == false)
            {
                return;
            }
            EnsureVerticalAlignmentFieldsCreated();

            editor.Tabs.LargeScreens.AddField(DatastoreItem.Spid, Id, VerticalAlignmentKey);
            editor.Tabs.MediumScreens.AddField(DatastoreItem.Spid, Id, VerticalAlignmentMediumKey);
            editor.Tabs.SmallScreens.AddField(DatastoreItem.Spid, Id, VerticalAlignmentSmallKey);
        }
        private void EnsureVerticalAlignmentFieldsCreated()
        {
            EnsureFieldCreated(VerticalAlignmentKey, "vertical-alignment", VerticalAlignmentLabel, null, null);
            EnsureFieldCreated(VerticalAlignmentMediumKey, "vertical-alignment", VerticalAlignmentLabel, null, null);
            EnsureFieldCreated(VerticalAlignmentSmallKey, "vertical-alignment", VerticalAlignmentLabel, null, null);
        }

        /// <summary>
        /// Starts with a space so it can be appended directly inside an element's opening tag.
        /// </summary>
        public string VerticalAlignmentAttributes => $" data-vertical-alignment-large=\"{VerticalAlignmentLarge}\" data-vertical-alignment-medium=\"{VerticalAlignmentMedium}\" data-vertical-alignment-small=\"{VerticalAlignmentSmall}\"";
        #endregion VerticalAlignment



        #region CSS

        public virtual string Css => ToCss().ToString();
        /// <summary>
        /// Returns an empty builder when the toggle is off, so stored CSS values have no effect
        /// until advanced styling mode is on.
        /// </summary>
        public virtual StringBuilder ToCss()
        {
            if (IsAdvancedStylingModeEnabled)
            {
                return CssProperties.ToCss();
            }
            return new StringBuilder();
        }

        #region Properties

        private Lazy<OfDatastoreItemCssMediaQueries> _CssProperties { get; }
        public OfDatastoreItemCssMediaQueries CssProperties => _CssProperties.Value;

        #endregion Properties
        #endregion CSS



        #region Editor
        public StringBuilder ToEditorCss()
        {
            if (IsAdvancedStylingModeEnabled)
            {
                return CssProperties.ToEditorCss();
            }
            return new StringBuilder();
        }

        /// <summary>
        /// Falls back to the large-screens tab when the editor reports no first tab.
        /// </summary>
        public virtual EditorTab GetFirstTab(Editor editor) => editor.Tabs.First ?? editor.Tabs.LargeScreens;

        public virtual EditorTab ConfigureFirstTab(EditorTab tab)
        {
            // Add the fields that define the advanced styling interface.
            AddAdvancedStylingModeFieldTo(tab);
            return tab;
        }
        /// <summary>
        /// Overridable hook; the base version only places the toggle on the first tab.
        /// </summary>
        public virtual void ConfigureEditor(Editor editor)
        {
            ConfigureFirstTab(GetFirstTab(editor));
        }
        /// <summary>
        /// Order matters: the toggle goes on the first tab before the per-size fields. CSS fields
        /// depend on the toggle's current stored value, so they are added last.
        /// </summary>
        public void AddTo(Editor editor)
        {
            // Configure the first tab.
            ConfigureEditor(editor);

            // The first and default mode requires vertical alignment.
            AddVerticalAlignmentFieldsTo(editor);
            // The second mode requires body.
            AddBodyFieldsTo(editor);
            // The third mode, advanced styling mode, allows full control of css over each media query.
            if (IsAdvancedStylingModeEnabled)
            {
                CssProperties.AddTo(editor);
            }
        }
        #endregion Editor
    }
    /// <summary>
    /// Collection side of styleable items; its editor CSS hook answers only for fields that belong
    /// to its own datastore.
    /// </summary>
    public abstract class StyleableItems<T, TModel> : OfItems<T, TModel>
        where T : StyleableItem
        where TModel : OfItemModel<T>
    {
        public StyleableItems(iWebsite website, string spid) : base(website, spid)
        {
        }

        public virtual void OnEditorCss(Selmelio.Module.SolriVan.FieldTypes.Html field, StringBuilder sb)
        {
            // Html fields from other datastores are ignored, so each collection adds CSS only for
            // its own items.
            if (field.Item.Spid != Datastore.Spid)
            {
                return;
            }
            // An id with no matching item adds nothing to the builder.
            if (Get(field.Item.Id, out var item))
            {
                sb.Append(item.ToEditorCss());
            }
        }
    }
}
