/*
 * Defines the 404s tab, which lists recorded missing-path requests from the pages API with the
 * most frequently requested first. It shows id, requested path, hit count and last request time,
 * and has edit and delete buttons.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Linq;
using Table = Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table;
using static Selmelio.Module.ChartJs.Model.Types;

namespace Selmelio.Module.Pages3.Views.PagesManager.Tabs
{
	public class f404s : PluginViewTab<f404>
	{
        public const string NAME		= "404s";
        public const string LABEL		= "404s";

        public f404s(Instance req) : base(req, NAME, LABEL)
        {
            Icon = "code";
        }

        API API { get { return WEBSITE.PagesAPI(); } }

        public override void Configure()
        {
            // Descending by Count puts the highest totals first; LINQ ordering is stable, so ties
            // keep the collection's enumeration order.
            var table = AddTable(() => API.f404s.All.Values.OrderByDescending(d => d.Count));

            table.Columns.Add("Id", i => i.Id);
            table.Columns.Add("Requested Path", i => i.Name);
            table.Columns.Add("Times Requested", i => i.Count);
            table.Columns.Add("Last Request", i => i.Last, true);
            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();
        }
	}
}
