/*
 * Base for views that render a fixed template instead of linked item content. For page sections,
 * the template is filled from the page and then wrapped by the section. Library sections get the
 * raw template, drafts reuse the published rendering, and no linked item is ever reported.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
    abstract public class StaticView : View
    {
        public StaticView(iWebsite website) : base(website) {}

        public override string ToHtml(Selmelio.Module.Pages3.PageSection section, Selmelio.Module.Pages3.Page page)
        {
            string lineHtml = Template();
            lineHtml = Parse(lineHtml, page);
            // This cast throws InvalidCastException when the section is not an OfItem.
            return ((OfItem)section).ToHtml(lineHtml);
        }

        public override string ToDraftHtml(Selmelio.Module.Pages3.PageSection section, Selmelio.Module.Pages3.Page page)
        {
            Logger.Important("ToDraftHtml() Not Implemented. Return ToHtml() instead.");
            return ToHtml(section, page);
        }

        public override string ToHtml(Selmelio.Module.Pages3.LibrarySection section, Selmelio.Module.Pages3.Page page)
        {
            // The template is returned without being parsed against the page.
            return Template();
        }

        public override bool LinkedItem(Selmelio.Module.Pages3.PageSection section, out iOfItem result)
        {
            result = null;
            return false;
        }
    }
}
