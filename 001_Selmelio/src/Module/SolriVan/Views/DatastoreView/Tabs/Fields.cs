/*
 * Fields tab of the datastore view: a table of the datastore's fields, skipping null entries and
 * sorted by name. It shows column, label and type, with edit and delete buttons on each row.
 */
using System.Linq;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Module.Pages3;

namespace Selmelio.Module.SolriVan.Views.DatastoreView.Tabs {
	public class Fields : PluginViewTab<DatastoreField> {
		public const string NAME = "Fields";
		public const string LABEL = "Fields";

		public Fields(Instance req) : base(req, NAME, LABEL) 
				{ Icon = "feed"; }

		public override void Configure() {
			var datastore = WEBSITE.Datastores.Get(Instance.AppId);
			// With no datastore the tab gets no table.
			if(datastore == null) return;
			var table = AddTable(() => APIExtensions.Fields(datastore).All.Where(d => d != null).OrderBy(d => d.Name));
			table.Columns.Add("Column", i => i.Name);
			table.Columns.Add("Label", i => i.Label);
			table.Columns.Add("Type", i => i.Type);
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
		}
	}
}
