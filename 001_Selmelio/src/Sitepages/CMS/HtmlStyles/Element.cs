/*
 * Builds a CSS declaration string and HTML attributes from a set of optional style settings.
 * `ToCss` collects one entry per set property, then adds the padding, margin and border entries,
 * drops empty entries and joins the rest with semicolons. When a CSS variable prefix is set, each
 * entry is appended again with "--" and the prefix in front. `ToStyleTag` wraps the result in an
 * HTML-encoded style attribute, and `GetAttributes` adds valign and tabindex after it. `Clone`
 * copies every setting and gives the padding, margin and border objects new copies.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System.Text;

namespace Selmelio.Sitepages.CMS.HtmlStyles;

public class Element : Selmelio.Core.iSerializable
{
    public Element()
    {
    }

    public Element(string cssVariablePrefix)
    {
        CssVariablePrefix = cssVariablePrefix;
    }

    /// <summary>
    /// Set only through the constructor, so an element created with the parameterless constructor
    /// never emits the prefixed copies of its declarations.
    /// </summary>
    public string CssVariablePrefix { get; }

    public string Class { get; set; } = string.Empty;
    public Display? Display { get; set; }
    /// <summary>
    /// Zero means "not set" for FontSize and Width; only values above zero are written.
    /// </summary>
    public int FontSize { get; set; } = 0;
    public string? FontColor { get; set; }
    public int Width { get; set; } = 0;
    /// <summary>
    /// A null Height is left out of the JSON when serialized.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public double? Height { get; set; }
    public string? BackgroundImage { get; set; }
    public string? BackgroundRepeat { get; set; }
    public string? BackgroundSize { get; set; }
    public string? BackgroundColor { get; set; }
    public string? BackgroundPosition { get; set; }
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }
    public VerticalAlignments? VerticalAlignment { get; set; }
    public HorizontalAlignments? HorizontalAlignment { get; set; }
    public int? TabIndex { get; set; }
    public double? Opacity { get; set; } = null;
    public Selmelio.Sitepages.CMS.HtmlStyles.Paddings? Padding { get; set; } = new Selmelio.Sitepages.CMS.HtmlStyles.Paddings();
    public Selmelio.Sitepages.CMS.HtmlStyles.Margins? Margin { get; set; } = new Selmelio.Sitepages.CMS.HtmlStyles.Margins();
    public Borders Borders { get; set; } = new Borders();

    public string ToCss()
    {
        var style = new List<string>();
        if (this.Display.HasValue)
        {
            // A label with spaces becomes a hyphenated lowercase value. For example, a label
            // "Inline Block" gives "display:inline-block".
            style.Add("display:" + this.Display.Value.ToLabel().DoReplace(" ", "-").ToLower());
        }
        if (Width > 0)
        {
            style.Add($"width:{Width}px");
        }
        if (this.Height.HasValue)
        {
            style.Add($"height:{this.Height}px");
        }
        if (FontSize > 0)
        {
            style.Add($"font-size:{FontSize}px");
        }
        if (this.FontColor.IsNotEmpty())
        {
            style.Add("color:" + FontColor);
        }
        if (this.BackgroundImage.IsNotEmpty())
        {
            style.Add("background-image:url(" + BackgroundImage + ")");
        }
        if (this.BackgroundRepeat.IsNotEmpty())
        {
            style.Add("background-repeat:" + BackgroundRepeat);
        }
        if (this.BackgroundSize.IsNotEmpty())
        {
            style.Add("background-size:" + BackgroundSize);
        }
        if (this.BackgroundColor.IsNotEmpty())
        {
            style.Add("background-color:" + BackgroundColor);
        }
        if (this.BackgroundPosition.IsNotEmpty())
        {
            style.Add("background-position:" + BackgroundPosition);
        }
        if (HorizontalAlignment != null)
        {
            style.Add("text-align:" + HorizontalAlignment.Value.ToName().ToLower());
        }
        if (IsBold)
        {
            style.Add("font-weight:bold");
        }
        if (IsItalic)
        {
            style.Add("font-style:italic");
        }
        if (this.Opacity.HasValue)
        {
            style.Add($"opacity:{Opacity}");
        }
        // Padding, margin or border settings with no values add empty strings here; the filter
        // below removes them.
        Padding?.AddTo(style, "padding");
        Margin?.AddTo(style, "margin");
        Borders?.AddTo(style);

        var items = style.Where(i => i.IsNotEmpty()).ToArray();
        // An element with nothing set returns an empty string, which makes `ToStyleTag` emit no
        // style attribute at all.
        if (items.Length == 0)
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder(items.Join(";")).Append(";");
        if (CssVariablePrefix.IsNotEmpty())
        {
            // The prefixed copies follow the plain declarations. For example, the entry
            // "width:10px" with prefix "btn-" gives "width:10px;--btn-width:10px".
            sb.Append(items.Select(i => "--" + CssVariablePrefix + i).ToList().Join(";"));
        }
        return sb.ToString();
    }

    public string ToStyleTag()
    {
        var css = ToCss();
        if (css.IsEmpty())
        {
            return string.Empty;
        }
        // HTML-encoding keeps quotes and ampersands in the values from ending the attribute early.
        return " style=\"" + System.Net.WebUtility.HtmlEncode(css) + "\"";
    }

    internal string GetAttributes()
    {
        var attributes = new StringBuilder(ToStyleTag());
        if (this.VerticalAlignment != null)
        {
            attributes.Append($" valign=\"{VerticalAlignment.Value.ToName().ToLower()}\"");
        }
        if (this.TabIndex != null)
        {
            attributes.Append($" tabindex=\"{TabIndex}\"");
        }
        return attributes.ToString();
    }

    /// <summary>
    /// Padding, Margin and Borders are cloned rather than shared, so editing the copy leaves the
    /// original's spacing untouched.
    /// </summary>
    public Element Clone()
    {
        return new Element(this.CssVariablePrefix)
        {
            Display = Display,
            FontSize = FontSize,
            FontColor = FontColor,
            Width = Width,
            Height = Height,
            Class = Class,
            BackgroundImage = BackgroundImage,
            BackgroundRepeat = BackgroundRepeat,
            BackgroundSize = BackgroundSize,
            BackgroundColor = BackgroundColor,
            BackgroundPosition = BackgroundPosition,
            IsBold = IsBold,
            IsItalic = IsItalic,
            Padding = Padding?.Clone(),
            Margin = Margin?.Clone(),
            VerticalAlignment = VerticalAlignment,
            HorizontalAlignment = HorizontalAlignment,
            TabIndex = TabIndex,
            Borders = Borders?.Clone(),
            Opacity = this.Opacity
        };
    }
}
