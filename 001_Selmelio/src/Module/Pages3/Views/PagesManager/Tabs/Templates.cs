/*
 * Defines the Templates tab, a table of every template from the pages API ordered by name. It has
 * a single name column and edit and delete buttons, with no toggle or sorting, unlike pages and
 * redirects.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Linq;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;

namespace Selmelio.Module.Pages3.Views.PagesManager.Tabs
{
	public class Templates : PluginViewTab<Template>
	{
        public const string NAME		= "templates";
        public const string LABEL		= "Templates";

        public Templates(Instance req) : base(req, NAME, LABEL)
        {
            Icon = "bitbucket";
        }

        API API { get { return WEBSITE.PagesAPI(); } }

        public override void Configure()
        {
            var table = AddTable(() => API.Templates.All.Values.OrderBy(d => d.Name));

            table.Columns.Add("Template", i => i.Name);
            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
        }
	}


}
