/*
 * Box padding settings that render with the "padding" prefix, with Clone copying all four sides.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.HtmlStyles;

public class Paddings : TRBL
{
    public Paddings(Paddings trbl) : base("padding", trbl)
    {
    }

    public Paddings() : base("padding")
    {
    }

    public Paddings Clone()
    {
        return new Paddings(this);
    }
}
