/*
 * Box margin settings; renders with the "margin" prefix and copies its four sides when cloned.
 */
namespace Selmelio.Sitepages.CMS.HtmlStyles;

public class Margins : TRBL
{
    public Margins(Margins trbl) : base("margin", trbl)
    {
    }

    public Margins() : base("margin")
    {
    }

    public Margins Clone()
    {
        return new Margins(this);
    }
}
