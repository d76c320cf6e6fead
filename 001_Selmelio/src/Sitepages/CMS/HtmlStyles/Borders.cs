/*
 * Stores the four sides of a box border and renders them as per-side CSS declarations. The
 * write-only Width, Color and Radius properties set one value on all four sides at once. The copy
 * constructor and Clone give each side a new Border object, so changing a clone leaves the
 * original untouched. `AddTo` removes the trailing semicolon before adding the result to a style
 * list.
 */
using Selmelio.Core;
using System.Text;

namespace Selmelio.Sitepages.CMS.HtmlStyles;

public class Borders
{
    public Border Top { get; set; } = new Border();
    public Border Right { get; set; } = new Border();
    public Border Bottom { get; set; } = new Border();
    public Border Left { get; set; } = new Border();

    public Borders()
    {
    }

    /// <summary>
    /// Reads all four sides of the source without null checks, so each side of the source must be
    /// set.
    /// </summary>
    public Borders(Borders borders)
    {
        Top = new Border(borders.Top.Clone());
        Right = new Border(borders.Right.Clone());
        Bottom = new Border(borders.Bottom.Clone());
        Left = new Border(borders.Left.Clone());
    }

    public int? Width
    {
        set
        {
            Top.Width = value;
            Right.Width = value;
            Bottom.Width = value;
            Left.Width = value;
        }
    }

    public string? Color
    {
        set
        {
            Top.Color = value;
            Right.Color = value;
            Bottom.Color = value;
            Left.Color = value;
        }
    }

    public int? Radius
    {
        set
        {
            Top.Radius = value;
            Right.Radius = value;
            Bottom.Radius = value;
            Left.Radius = value;
        }
    }

    /// <summary>
    /// The result can be empty or hold several semicolon-joined declarations. For example, a top
    /// width of 1 and a top color of red give "border-top-width:1px;border-top-color:red", added as
    /// one entry.
    /// </summary>
    public void AddTo(List<string> style)
    {
        style.Add(ToCss().StripTrailing(";"));
    }

    /// <summary>
    /// A null side is skipped. Sides are emitted in top, right, bottom, left order.
    /// </summary>
    public string ToCss()
    {
        StringBuilder style = new StringBuilder();
        if (Top != null)
        {
            style.Append(Top.ToCss("top"));
        }
        if (Right != null)
        {
            style.Append(Right.ToCss("right"));
        }
        if (Bottom != null)
        {
            style.Append(Bottom.ToCss("bottom"));
        }
        if (Left != null)
        {
            style.Append(Left.ToCss("left"));
        }
        return style.ToString();
    }

    public Borders Clone()
    {
        return new Borders(this);
    }
}

/// <summary>
/// One border side. A null width, color or radius means "not set" and emits nothing.
/// </summary>
public class Border
{
    public Border()
    {
    }

    public Border(Border b)
    {
        Width = b.Width;
        Color = b.Color;
        Style = b.Style;
        Radius = b.Radius;
    }

    public int? Width { get; set; }
    public string? Color { get; set; }
    public string Style { get; set; } = "solid";
    public int? Radius { get; set; }

    public string ToCss(string prefix)
    {
        StringBuilder style = new StringBuilder();
        if (Width.HasValue)
        {
            style.Append($"border-{prefix}-width:{Width}px;");
        }
        if (Color.IsNotEmpty())
        {
            style.Append($"border-{prefix}-color:{Color};");
        }
        // "solid" is the default and is not written, so a default border emits no style
        // declaration.
        if (Style.IsNotEmpty() && Style != "solid")
        {
            style.Append($"border-{prefix}-style:{Style};");
        }
        if (Radius.HasValue)
        {
            style.Append($"border-{prefix}-radius:{Radius}px;");
        }
        return style.ToString();
    }

    public Border Clone()
    {
        return new Border(this);
    }
}
