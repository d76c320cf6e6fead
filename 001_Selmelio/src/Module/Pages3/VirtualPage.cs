/*
 * Abstract base for virtual pages, holding a settable default author string shared process-wide.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.HtmlElements;

namespace Selmelio.Module.Pages3
{
    public abstract class VirtualPage
    {
        protected VirtualPage()
        {
 
        }

        public static string DefaultAuthor { get; set; } = "SolriVan Inc.";

    }
}
