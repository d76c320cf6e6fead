/*
 * Row action for the base page library containers table. It finds the datastore from the app id
 * and the container from the request id, then removes that container from the datastore's base
 * page library section list.
 */
using System;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.Pages3;

namespace Selmelio.Module.SolriVan.Views.DatastoreView.Actions
{
	public class RemoveBasePageLibrarySection : PluginViewAction {
		public const string ACTION = "RemoveBasePageLibrarySection";

		public RemoveBasePageLibrarySection(PluginView view) : base(view) {
			Icon = "trash"; ContainsInput = false; IsButton = false;
		}
		public override string Name { get { return ACTION; } }
		public override string Label { get { return "Remove"; } }
		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {
			var datastore = WEBSITE.Datastores.Get(req.AppId);
			if(datastore == null) { req.SetErrorMessage("Datastore not found."); return false; }
			// req.Request.Id names the library section to remove, not the datastore.
			var container = WEBSITE.PagesAPI().LibrarySections.Get(req.Request.Id);
			if(container == null) { req.SetErrorMessage("Container not found."); return false; }

			// Only the base page list changes; the per-item LibrarySections list is not touched.
			datastore.PageSettings().BasePageLibrarySections.Remove(container);
			return true;
		}
	}
}
