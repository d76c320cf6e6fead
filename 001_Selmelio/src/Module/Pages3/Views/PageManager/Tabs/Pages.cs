/*
 * Child Pages tab for one page, listing its children sorted by Slug with Id, title and a slug
 * column derived from the parent. Two row actions let a child's slug be edited or a template be
 * made from it. These are followed by edit-page, delete and toggle buttons, with the toggle bound
 * to API.Pages.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Core;
using Selmelio.Module.Attributes;
using Selmelio.Module.Pages3.Views.PageManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.PageManager.Tabs
{
    /////////////////////////////////////////////////////////////////////
    [Impl(typeof(IPluginViewTab))]
    public class Pages : PluginViewTab<Page>
    {
        public const string NAME = "pages";
        public const string LABEL = "Child Pages";

        private Page Page { get; }

        public Pages(Instance req, Page page) : base((Selmelio.Sitepages.CMS.Views.ModelViews.Instance<SolriVanRequest>)req, NAME, LABEL)
        {
            Page = page;

            Icon = "chrome";
        }

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////
        public override void Configure()
        {
            // Children sort by Slug with the default string comparer, so /a/zeta comes after
            // /a/beta.
            var table = AddTable(() => Page.Children.All.OrderBy(d => d.Slug));
            table.Columns.Add("Id", (p) => p.Id);
            table.Columns.Add("Title", (p) => p.Name);

            // Each child's Slug is passed through StripStarting with the parent's Slug, so the
            // column depends on both the child and the Page held by this tab.
            table.Columns.Add("Slug", (p) => p.Slug.StripStarting(Page.Slug));

            table.Columns.AddAction(typeof(EditChildPageSlug));
            table.Columns.AddAction(typeof(CreateTemplateFromChild));

            table.Columns.AddEditPageButtonAndLink(p => p.Id);
            table.Columns.AddDeleteButton();
            table.Columns.AddToggleButton(() => API.Pages);
        }
    }
}
