/*
 * Shows the site's recorded exceptions as a table tab, with the most recent last occurrence first.
 * Each row shows dates, a count, a name and a type, with edit and delete buttons.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Tabs
{
	public class Exceptions : PluginViewTab<Selmelio.Sitepages.CMS.Exception_>
	{
		public const string NAME = "Exceptions";
		public const string LABEL = "Exceptions";

		public Exceptions(Instance req) : base(req, NAME, LABEL) 
		{
		}

		public override void Configure()
		{
			// The rows come from a delegate rather than a fixed list. Rows with the same last
			// occurrence are ordered by the newer first occurrence.
			Table<SolriVanRequest,Selmelio.Sitepages.CMS.Exception_> em = AddTable(() => WEBSITE.Exceptions.All.Values.OrderByDescending(c => c.LastOccurence).ThenByDescending(c => c.FirstOccurence));

			em.Columns.Add("Last Occurence", i => i.LastOccurence, true);
			em.Columns.Add("First Occurence", i => i.FirstOccurence, true);
			em.Columns.Add("Total Occurences", i => i.Quantity);
			em.Columns.Add("Exception", i => i.Name);
			em.Columns.Add("Type", i => i.ExceptionType);
			em.Columns.AddEditButton();
			em.Columns.AddDeleteButton();
		}
	}
}
