/*
 * Defines the Pages tab, a table of every page from the pages API sorted by slug. Id, name and
 * slug are edit links, and each row also offers slug editing, template creation, a link to the
 * page, delete and toggle.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.PagesManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Linq;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;

namespace Selmelio.Module.Pages3.Views.PagesManager.Tabs
{
    public class Pages : PluginViewTab<Page>
	{
        public const string NAME		= "pages";
        public const string LABEL		= "Pages";

        public Pages(Instance req) : base(req, NAME, LABEL)
        {
            Icon = "dashboard";
        }

        /// <summary>
        /// Calls WEBSITE.PagesAPI() on every access instead of storing the result, so the lambdas
        /// below read it each time they run.
        /// </summary>
        API API { get { return WEBSITE.PagesAPI(); } }

        public override void Configure()
        {
            // The row source is a lambda, so the pages are read and ordered whenever the table
            // calls it, not once here.
            var table = AddTable(() => API.Pages.All.Values.OrderBy(d => d.Slug));

            table.Columns.AddEditLink("Id", p => p.Id.ToString());
            table.Columns.AddEditLink("Name", p => p.Name);
            table.Columns.AddEditLink("Page", p => p.Slug);

            table.Columns.AddAction(typeof(EditSlug));
            table.Columns.AddAction(typeof(CreateTemplate));
            table.Columns.AddLinkToPageButton(p => p.Id);
            table.Columns.AddDeleteButton();

        
            // The toggle is given the same page collection that supplies the rows.
            table.Columns.AddToggleButton(() => API.Pages);
        }
	}
}
