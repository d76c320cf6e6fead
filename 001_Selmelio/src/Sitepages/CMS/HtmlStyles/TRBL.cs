/*
 * Base for four-sided pixel values such as padding and margin, stored as nullable top, right,
 * bottom and left sides. The write-only Value property sets all four sides at once. `ToCss` writes
 * one shorthand declaration when all four sides match and otherwise one declaration per side that
 * is set.
 */
using Selmelio.Core;
using System.Text;

namespace Selmelio.Sitepages.CMS.HtmlStyles;

public abstract class TRBL : iSerializable
{
    public TRBL(string prefix, TRBL trbl)
    {
        Prefix = prefix;
        Top = trbl.Top;
        Right = trbl.Right;
        Bottom = trbl.Bottom;
        Left = trbl.Left;
    }
    public TRBL(string prefix)
    {
        Prefix = prefix;
    }

    public string Prefix { get; }

    public int? Top { get; set; }
    public int? Right { get; set; }
    public int? Bottom { get; set; }
    public int? Left { get; set; }
    public int? Value
    {
        set
        {
            Top = value;
            Right = value;
            Bottom = value;
            Left = value;
        }
    }

    /// <summary>
    /// Only the Prefix set in the constructor is used in the output.
    /// </summary>
    public void AddTo(List<string> style, string prefix)
    {
        style.Add(ToCss().StripTrailing(";"));
    }

    public string ToCss()
    {
        // All four sides must be set and equal for the shorthand. For example, 5 on every side
        // gives "padding:5px;", while top 5 with the other sides null gives "padding-top:5px;".
        // When every side is null the result is empty.
        if (IsAllSame())
        {
            return $"{Prefix}:{Top}px;";
        }

        StringBuilder style = new StringBuilder();
        if (Top.HasValue)
        {
            style.Append($"{Prefix}-top:{Top}px;");
        }
        if (Right.HasValue)
        {
            style.Append($"{Prefix}-right:{Right}px;");
        }
        if (Bottom.HasValue)
        {
            style.Append($"{Prefix}-bottom:{Bottom}px;");
        }
        if (Left.HasValue)
        {
            style.Append($"{Prefix}-left:{Left}px;");
        }
        return style.ToString();
    }

    private bool IsAllSame()
    {
        return Top != null && Right != null && Bottom != null && Left != null && Top == Right && Right == Bottom && Bottom == Left;
    }
}
