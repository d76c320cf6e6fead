/*
 * Lists the datastore records that have a name, ordered by name, with Id, edit and delete columns.
 */
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Tabs
{
	public class Datastores : PluginViewTab<DatastoreData>
	{
		public const string NAME = "datastores";
		public const string LABEL = "Datastores";

		public Datastores(Instance req) : base(req, NAME, LABEL) 
		{
			Icon = "info-circle";
		}

		public override void Configure()
		{
			AddTable();
		}

		/// <summary>
		/// This private AddTable takes no arguments, so the call inside it resolves to the base
		/// overload that takes a row source. Unnamed datastores never appear.
		/// </summary>
		private void AddTable()
		{
			Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table<SolriVanRequest,DatastoreData> table = this.AddTable(() => WEBSITE.SolriVanAPI().DatastoreDatas.All.Values.Where(d => !d.Name.IsEmpty()).OrderBy(s => s.Name));

			table.Columns.Add("Id", (i) => i.Id);
			table.Columns.Add("Datastore", (i) => i.Name);

			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
		}

	}
}
