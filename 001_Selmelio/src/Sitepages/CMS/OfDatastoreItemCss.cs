/*
 * Turns the style settings stored on a datastore item into CSS text and into editor fields for
 * changing them. Each property reads one column of the item's data and writes CSS declarations for
 * one or more CSS properties. It can also add a matching field to an editor tab. Properties groups
 * a fixed set of them, all under one column prefix. It sends font properties to a content selector
 * and the rest to a container selector, and can wrap the result in a media query. When a property
 * gives nothing, it can use the matching property of a fallback instance. The outer class ties one
 * item to one Properties set.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public class OfDatastoreItemCss
	{
		/// <summary>
		/// Base for one styleable setting: T is the type read from the item's data, and GetCssValue
		/// turns that value into CSS text, where an empty string means "emit nothing".
		/// </summary>
		public abstract class Property<T> : iProperty
		{
			public string             DatabaseColumn { get; set; }
			/// <summary>
			/// A single value can be written to several CSS properties at once, as the margin pairs
			/// set up in Initialize do.
			/// </summary>
			public List<string>       CssProperties  { get; set; } = new List<string>();
			public T           Default        { get; set; }
			public string             Label          { get; set; }
			public Boolean            IsEnabled      { get; set; } = true;
			public string             FieldType      { get; set; } = "text";

			/// <summary>
			/// Shortcut over CssProperties: reading gives the first entry, or an empty string when
			/// the list is empty, and writing replaces the whole list with just that one entry.
			/// </summary>
			public string CssProperty
			{
				get
				{
					if (!CssProperties.Any()) { return string.Empty; }

					return CssProperties.First();
				}
				set
				{
					CssProperties = new List<string>() { value };
				}
			}

			public Boolean IsFont       { get; set; }
			public Boolean IsBackground { get; set; }

			public abstract T      GetValue(iOfItem item);
			/// <summary>
			/// Returns an empty builder when the selector is empty, when there are no CSS
			/// properties, or when the value gives no CSS text. Callers rely on that emptiness to
			/// decide on a fallback.
			/// </summary>
			public virtual StringBuilder ToCss(iOfItem item, string selector)
			{
				if (selector.IsEmpty()) { return new StringBuilder(); }
				if (!CssProperties.Any()) { return new StringBuilder(); }

				string value = GetCssValue(item);

				if (value.IsEmpty()) { return new StringBuilder(); }

				StringBuilder result = new StringBuilder();

				foreach (string cssProperty in CssProperties)
				{
					// The selector is not written here; the caller wraps these declarations in a
					// rule. For example, a value of "10px" with margin-top and margin-bottom gives
					// "margin-top:10px;margin-bottom:10px;".
					result.Append(cssProperty).Append(":").Append(value.ToString()).Append(";");
				}

				return result;
			}

			public abstract string GetCssValue(iOfItem item);

			/// <summary>
			/// Adds the editor field for DatabaseColumn and then brings its type, label and helper
			/// text in line with this property. Label and helper text are overwritten only when
			/// they are non-empty, so an empty one leaves the field's existing text in place.
			/// </summary>
			public virtual Boolean AddTo(EditorTab editorTab, out DatastoreItemField itemField, out string errorMessage)
			{
				if (!CssProperties.Any())
				{
					itemField    = null;
					errorMessage = "no css properties";

					return false;
				}

				// When AddField fails, its itemField and errorMessage are passed straight back to
				// the caller.
				if (!editorTab.AddField(DatabaseColumn, out itemField, out errorMessage)) { return false; }

				if (itemField.Field.Type != FieldType) { itemField.Field.Type = FieldType; }
				if (!Label.IsEmpty() && itemField.Field.Label != Label) { itemField.Field.Label = Label; }
				if (!HelperText.IsEmpty() && itemField.HelperText != HelperText) { itemField.HelperText = HelperText; }

				return true;
			}

			public abstract string HelperText { get; }

		}

		public class String : Property<string>
		{
			public override string GetValue(iOfItem item)
			{
				return item.Data.Get(DatabaseColumn).OrDefault(Default);
			}

			public override string GetCssValue(iOfItem item)
			{
				return GetValue(item);
			}

			/// <summary>
			/// Helper text is HTML; an empty Default gives no helper text, and then AddTo leaves
			/// the field's existing helper text alone.
			/// </summary>
			public override string HelperText
			{
				get
				{
					if (!Default.IsEmpty()) { return "Defaults to <strong>" + Default + "</strong> if left empty"; }

					return string.Empty;
				}
			}
		}
		public class Integer : Property<Int32>
		{
			/// <summary>
			/// Appended directly after the number, so 12 becomes "12px".
			/// </summary>
			public string Unit        { get; set; } = "px";

			public Integer()
			{
				FieldType = "number-selector";
			}

			public override Int32  GetValue(iOfItem item)
			{
				return item.Data.Get<Int32>(DatabaseColumn).OrDefault(Default);
			}

			public override string GetCssValue(iOfItem item)
			{
				Int32 intValue = GetValue(item);

				// Zero yields no CSS, so a stored 0 can't emit an explicit zero and is treated the
				// same as no value.
				if (intValue == 0) { return string.Empty; }

				return intValue.ToString() + Unit;
			}

			public override string HelperText
			{
				get
				{
					if (Default != 0) { return $"Defaults to <strong>{Default}</strong> if left empty"; }

					return string.Empty;
				}
			}
		}
		public class Double : Property<double>
		{
			/// <summary>
			/// Units default to em here, but Width and Height in Initialize override this with px
			/// and vw.
			/// </summary>
			public string Unit        { get; set; } = "em";

			public Double()
			{
				FieldType     = "number-selector";
			}

			public override double GetValue(iOfItem item)
			{
				return item.Data.Get<double>(DatabaseColumn).OrDefault(Default);
			}

			public override string GetCssValue(iOfItem item)
			{
				double dubValue = GetValue(item);

				if (dubValue == 0) { return string.Empty; }

				// The invariant culture keeps the dot as the decimal separator, so 1.5 gives
				// "1.5em" on any server locale and never "1,5em".
				return dubValue.ToString(CultureInfo.InvariantCulture) + Unit;
			}

			public override string HelperText
			{
				get
				{
					if (Default != 0D) { return $"Defaults to {Default} if left empty"; }

					return string.Empty;
				}
			}
		}
		/// <summary>
		/// An image field whose value is a URL and whose focal point is kept in two extra columns,
		/// used as background-position.
		/// </summary>
		public class BackgroundImage : String
		{
			public BackgroundImage()
			{
				FieldType   = "image";
				CssProperty = "background-image";
			}
			
			/// <summary>
			/// Reads the columns DatabaseColumn + "anchorx" and + "anchory"; each one that is empty
			/// comes back as "50%", so with neither set the position is "50% 50%".
			/// </summary>
			string GetAnchorValue(iOfItem item)
			{
				string left = item.Data.Get(DatabaseColumn + "anchorx").OrDefault("50%");
				string top  = item.Data.Get(DatabaseColumn + "anchory").OrDefault("50%");

				return left + " " + top;
			}

			public override StringBuilder ToCss(iOfItem item, string selector)
			{
				// background-position is only appended when an image is set, so an empty result
				// lets the caller try the fallback.
				StringBuilder result = base.ToCss(item, selector);

				if (result.IsEmpty()) { return result; }

				return result.Append("background-position:").Append(GetAnchorValue(item)).Append(";");
			}

			/// <summary>
			/// For example, a stored "a.jpg" becomes "url(a.jpg)", and ToCss then gives
			/// "background-image:url(a.jpg);background-position:50% 50%;" when no anchor is set.
			/// </summary>
			public override string GetCssValue(iOfItem item)
			{
				string value = GetValue(item);

				if (value.IsEmpty()) { return string.Empty; }

				return "url(" + value + ")";
			}

			public override string HelperText
			{
				get
				{
					if (!Default.IsEmpty()) { return "Defaults to <img src=\"" + Default + "\" style=\"width: 100px\" /> if left empty"; }

					return string.Empty;
				}
			}

			public override Boolean AddTo(EditorTab editorTab, out DatastoreItemField field, out string errorMessage)
			{
				if(!base.AddTo(editorTab, out field, out errorMessage)) { return false; }

				// Turning on the anchor picker is what fills the anchorx and anchory columns that
				// GetAnchorValue reads.
				if (!field.Field.Image.IsAnchorEnabled) { field.Field.Image.IsAnchorEnabled = true; }
			
				return true;
			}

		}
		/// <summary>
		/// Holds one instance of every style property, with column names built from a shared
		/// prefix. It also holds the selectors, the media query and the fallback used when
		/// producing CSS.
		/// </summary>
		public class Properties
		{
			public Properties(string prefix)
			{
				Initialize(prefix);
			}
			public Properties()
				: this("")
			{

			}

			public OfDatastoreItemCss.String FontFamily         { get; set; }
			public OfDatastoreItemCss.Integer FontSize           { get; set; }
			public OfDatastoreItemCss.String FontColor          { get; set; }
			public OfDatastoreItemCss.String FontWeight         { get; set; }
			public OfDatastoreItemCss.Double  LineHeight         { get; set; }
			public OfDatastoreItemCss.Double  LetterSpacing      { get; set; }
			public OfDatastoreItemCss.String TextAlign          { get; set; }
			public OfDatastoreItemCss.Integer ContainerPaddingTop    { get; set; }
			public OfDatastoreItemCss.Integer ContainerPaddingRight  { get; set; }
			public OfDatastoreItemCss.Integer ContainerPaddingBottom { get; set; }
			public OfDatastoreItemCss.Integer ContainerPaddingLeft   { get; set; }
			public OfDatastoreItemCss.Integer ContentPaddingTop      { get; set; }
			public OfDatastoreItemCss.Integer ContentPaddingRight    { get; set; }
			public OfDatastoreItemCss.Integer ContentPaddingBottom   { get; set; }
			public OfDatastoreItemCss.Integer ContentPaddingLeft     { get; set; }
            public OfDatastoreItemCss.Integer VerticalMargin         { get; set; }
            public OfDatastoreItemCss.Integer HorizontalMargin       { get; set; }
            public OfDatastoreItemCss.String BackgroundColor    { get; set; }
			public OfDatastoreItemCss.BackgroundImage BackgroundImage { get; set; }
            public OfDatastoreItemCss.Double Width { get; set; }
            public OfDatastoreItemCss.Double Height { get; set; }
            public string ContainerSelector { get; set; }
			public string ContentSelector   { get; set; }

            /// <summary>
            /// Passing a single selector makes container and content rules fall under the same
            /// selector, so ToCss merges them into one block.
            /// </summary>
            public Properties(string prefix, string selector)
                : this(prefix)
            {
                ContainerSelector = selector;
				ContentSelector   = selector;
            }
            public Properties(string prefix, string containerSelector, string textSelector)
                : this(prefix)
            {
                ContainerSelector = containerSelector;
                ContentSelector   = textSelector;
            }

            void Initialize(string prefix)
            {
                // Each column name is the prefix plus a fixed suffix; for example, the prefix
                // "medium_" gives the column "medium_fontsize".
                FontFamily  = new String()  { DatabaseColumn = prefix + "fontfamily",  CssProperty = "font-family", Label = "Font Family", IsFont = true, FieldType = "google-font" };
                FontSize    = new Integer() { DatabaseColumn = prefix + "fontsize",    CssProperty = "font-size",   Label = "Font Size (in px)", FieldType = "number", IsFont = true };
                FontColor   = new String()  { DatabaseColumn = prefix + "fontcolor",   CssProperty = "color",       Label = "Font Colour", IsFont = true, FieldType = "css-color" };
                FontWeight  = new String()  { DatabaseColumn = prefix + "fontweight",  CssProperty = "font-weight", Label = "Font Weight", IsFont = true, FieldType = "css-font-weight" };
                LineHeight  = new Double()  { DatabaseColumn = prefix + "lineheight",  CssProperty = "line-height", Label = "Line Height (in em)", FieldType = "number", IsFont = true };
                LetterSpacing = new Double() { DatabaseColumn = prefix + "letterspacing", CssProperty = "letter-spacing",Label = "Letter Spacing (in em)", FieldType = "number", IsFont = true };
                TextAlign   = new String()  { DatabaseColumn = prefix + "textalign",   CssProperty = "text-align",  Label = "Text Alignment", IsFont = true, FieldType = "css-text-align" };

                ContainerPaddingTop    = new Integer() { DatabaseColumn = prefix + "containerpaddingtop",    CssProperty = "padding-top",    Label = "Container Padding - Top (in px)", FieldType = "number" };
                ContainerPaddingRight  = new Integer() { DatabaseColumn = prefix + "containerpaddingright",  CssProperty = "padding-right",  Label = "Container Padding - Right (in px)", FieldType = "number" };
                ContainerPaddingBottom = new Integer() { DatabaseColumn = prefix + "containerpaddingbottom", CssProperty = "padding-bottom", Label = "Container Padding - Bottom (in px)", FieldType = "number" };
                ContainerPaddingLeft   = new Integer() { DatabaseColumn = prefix + "containerpaddingleft",   CssProperty = "padding-left",   Label = "Container Padding - Left (in px)", FieldType = "number" };
                // Content paddings are flagged IsFont, so although they are not fonts they go to
                // the content selector rather than the container one.
                ContentPaddingTop      = new Integer() { DatabaseColumn = prefix + "contentpaddingtop",      CssProperty = "padding-top",    Label = "Content Padding - Top (in px)", FieldType = "number", IsFont = true };
                ContentPaddingRight    = new Integer() { DatabaseColumn = prefix + "contentpaddingright",    CssProperty = "padding-right",  Label = "Content Padding - Right (in px)", FieldType = "number", IsFont = true };
                ContentPaddingBottom   = new Integer() { DatabaseColumn = prefix + "contentpaddingbottom",   CssProperty = "padding-bottom", Label = "Content Padding - Bottom (in px)", FieldType = "number", IsFont = true };
                ContentPaddingLeft     = new Integer() { DatabaseColumn = prefix + "contentpaddingleft",     CssProperty = "padding-left",   Label = "Content Padding - Left (in px)", FieldType = "number", IsFont = true };
                
                // One stored value feeds two CSS properties, so a vmargin of 8 writes both
                // margin-top:8px and margin-bottom:8px.
                VerticalMargin      = new Integer() { DatabaseColumn = prefix + "vmargin",   CssProperties = new List<string>() { "margin-top", "margin-bottom" }, Label = "Vertical Margin (in px)", FieldType = "number" };
                HorizontalMargin    = new Integer() { DatabaseColumn = prefix + "hmargin",   CssProperties = new List<string>() { "margin-left", "margin-right" }, Label = "Horizontal Margin (in px)", FieldType = "number" };
                
                BackgroundColor     = new String()  { DatabaseColumn = prefix + "backgroundcolor",   CssProperty = "background-color", Label = "Background Colour", FieldType = "css-color", IsBackground = true  };
                BackgroundImage     = new BackgroundImage()  { DatabaseColumn = prefix + "backgroundimage",   CssProperty = "background-image", Label = "Background Image", FieldType = "image", IsBackground = true  };
                
                // Width and Height start disabled, so AllEnabled leaves them out of both CSS and
                // editor output until EnableAll or a caller sets IsEnabled.
                Width               = new Double()  { DatabaseColumn = prefix + "width",   CssProperty = "width", Label = "Container Width (in px)",  IsBackground = true, IsEnabled = false, FieldType = "number", Unit = "px" };
                Height              = new Double()  { DatabaseColumn = prefix + "height",   CssProperty = "height", Label = "Container Height", IsBackground = true, IsEnabled = false, FieldType = "container-dimensions-large", Unit = "vw"  };
            }
			
			/// <summary>
			/// Another item's CSS settings consulted property by property when this one's property
			/// produces nothing.
			/// </summary>
			internal OfDatastoreItemCss Fallback { get; set; }
            MediaQuery _MediaQuery;
            /// <summary>
            /// Besides wrapping the output, setting a media query changes Height's editor field
            /// type to match its breakpoint; a null value or any other type leaves Height
            /// unchanged.
            /// </summary>
            public MediaQuery MediaQuery 
			{ 
				get => _MediaQuery; 
				set
				{
					_MediaQuery = value;

					if (value is null) { return; }

					switch (value.Type)
					{
                        case BreakPointTypes.Large:

                            Height.FieldType = "container-dimensions-large";

                            break;

                        case BreakPointTypes.Medium:

                            Height.FieldType = "container-dimensions-medium";

                            break;

                        case BreakPointTypes.Small:

                            Height.FieldType = "container-dimensions-small";

                            break;

                        default:

                            break;
                    }
				}
			}

            /// <summary>
            /// Builds a new list on each call, in a fixed order; the fallback lookup in ToCss
            /// depends on that order being the same across instances.
            /// </summary>
            public ReadOnlyCollection<iProperty> All()
            {
                return new ReadOnlyCollection<iProperty>(new List<iProperty>()
                    {
                        FontFamily
                        , FontSize
                        , FontColor
                        , FontWeight
                        , LineHeight
                        , LetterSpacing
                        , TextAlign
                        , ContainerPaddingTop
                        , ContainerPaddingRight
                        , ContainerPaddingBottom
                        , ContainerPaddingLeft
                        , ContentPaddingTop
                        , ContentPaddingRight
                        , ContentPaddingBottom 
                        , ContentPaddingLeft
                        , VerticalMargin
                        , HorizontalMargin
                        , BackgroundColor
                        , BackgroundImage
                        , Width
                        , Height
                });
            }

			public IEnumerable<iProperty> AllEnabled()
			{
				return All().Where(p => p.IsEnabled is true);
            }

            public StringBuilder ToEditorCss(iOfItem item)
            {
                // Both selectors are "body", so every enabled property lands in one body rule. The
                // extra body rule is appended after any media-query wrapping, so it is never
                // inside the query.
                return ToCss(item, "body", "body").Append("body{background-repeat:no-repeat;background-size:cover;}");
            }

            public StringBuilder ToCss(iOfItem item)
            {
                return ToCss(item, ContainerSelector, ContentSelector);
            }

            /// <summary>
            /// Groups declarations by selector so each selector is written once. With a container
            /// selector ".c" and a content selector ".t", the output is ".c{...}.t{...}". When both
            /// are the same, the output is a single block.
            /// </summary>
            public StringBuilder ToCss(iOfItem item, string containerSelector, string contentSelector)
			{
				Dictionary<string, StringBuilder> selectorsToRules = new Dictionary<string, StringBuilder>();

				foreach (iProperty P in AllEnabled())
				{
					string selector;
					// Chooses by IsFont, not IsBackground, so the content paddings also use the
					// content selector.
					if (P.IsFont)       { selector = contentSelector; }
					else           { selector = containerSelector; }

					// A property whose selector is empty is skipped entirely, with no fallback
					// tried.
					if (!selector.IsEmpty())
					{
						StringBuilder value = P.ToCss(item, selector);

						// Fallback lookup goes by the property's position in All(), so each
						// property is matched with its own counterpart in the fallback.
						if (value.IsEmpty() && Fallback != null)
						{
							// The fallback property's own ToCss reads only its own column, so this
							// reaches one level: an instance falling back to Medium does not get
							// Large's value through it.
							iProperty P2 = Fallback.P.All()[All().IndexOf(P)];

							if (P2 != null) { value = P2.ToCss(item, selector); }
						}

						// Even an empty builder is stored for a new selector, so a selector whose
						// properties all give nothing still appears, as "selector{}".
						if (selectorsToRules.TryGetValue(selector, out var values))
						{
							values.Append(value);
						}
						else
						{
							selectorsToRules.Add(selector, value);
						}
					}
				}

				StringBuilder nonColumnCss = new StringBuilder();

				foreach (var kvp in selectorsToRules)
				{
					nonColumnCss.Append(kvp.Key)
						.Append("{")
						.Append(kvp.Value)
						.Append("}");
				}


				// The whole set of rules is handed to the media query to wrap; without one, the
				// bare rules are returned.
				if (MediaQuery != null)	{ return MediaQuery.ToCss(nonColumnCss); }

				return nonColumnCss;
			}
			
			public  Properties SetBackgroundSelector(string selector) { ContainerSelector = selector; return this;}
			public  Properties SetFontSelector      (string selector) { ContentSelector     = selector; return this;}

			public  Properties DisableNonFonts()
			{
				// The Disable and Enable helpers return this so calls can be chained;
				// DisableNonFonts touches only properties not flagged IsFont, which includes Width
				// and Height.
				foreach (var p in AllEnabled().Where(p => !p.IsFont)) { p.IsEnabled = false; }

				return this;
			}
			public  Properties DisableFonts()
			{
				foreach (var p in AllEnabled().Where(p => p.IsFont)) { p.IsEnabled = false; }

				return this;
			}
			public  Properties EnableAll()
			{
				// This also enables Width and Height, which start disabled.
				foreach (var p in All()) { p.IsEnabled = true; }

				return this;
			}
			public  Properties DisableAll()
			{
				foreach (var p in AllEnabled()) { p.IsEnabled = false; }

				return this;
			}
			/// <summary>
			/// Matches only the first CSS property of each entry, and returns the first match in
			/// All() order. So "padding-top" gives ContainerPaddingTop rather than
			/// ContentPaddingTop, and "margin-bottom" matches nothing.
			/// </summary>
			public iProperty GetByCssProperty(string cssProperty)
			{
				return this.All().FirstOrDefault(p => p.CssProperty == cssProperty);
			}
			
		}

		/// <summary>
		/// The non-generic view of a property that Properties uses to list, toggle, render and add
		/// properties without knowing T.
		/// </summary>
		public interface iProperty
		{
            Boolean IsEnabled      { get; set; }
            Boolean IsFont         { get; set; }
            Boolean IsBackground   { get; set; }
            string  CssProperty    { get; set; }
            StringBuilder ToCss(iOfItem item, string selector);
			Boolean AddTo(EditorTab editorTab, out DatastoreItemField datastoreItemField, out string errorMessage);
        }

		public iOfItem          Item      { get; }
			
		/// <summary>
		/// Also read through Fallback.P by other instances during their ToCss.
		/// </summary>
		public Properties P { get; }

		public OfDatastoreItemCss(iOfItem item, Properties properties)
		{
			Item   = item;
			P      = properties;
		}
        public OfDatastoreItemCss(iOfItem item)
		: this(item, new Properties())
        {

        }


        public StringBuilder ToCss()
		{
			return P.ToCss(Item);
		}
		public StringBuilder ToEditorCss()
		{
            return P.ToEditorCss(Item);
        }

		public void AddTo(Editor editor, string tabName)
		{
			AddTo(editor.Tabs.Add(tabName));
		}
		/// <summary>
		/// Adds a field for each enabled property, ignoring each property's success and error
		/// message, and always reports true.
		/// </summary>
		public Boolean AddTo(EditorTab tab)
		{
			foreach (var property in P.AllEnabled())
			{
				property.AddTo(tab, out _, out _);
			}

			return true;
		}

	}
}
