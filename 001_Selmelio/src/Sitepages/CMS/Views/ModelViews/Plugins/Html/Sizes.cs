/*
 * Four width steps from a quarter to full; Quarter is the zero default.
 */
using System;
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html
{
    public enum Sizes
    {
        Quarter,
        Half,
        ThreeQuarter,
        Full
    }
}
