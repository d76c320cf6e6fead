/*
 * Adds a library container to a datastore's page settings, either for each item or for the base
 * page. Input builds a form with a context choice (typeid) and a container choice (containerid),
 * listing all library sections sorted by module and then by section. OnRequest reads those two
 * query values back, looks up the datastore and container, and adds the container to the list that
 * the type selects.
 */
using System;
using System.Linq;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.Pages3;

namespace Selmelio.Module.SolriVan.Views.DatastoreView.Actions {

	public class AddLibrarySection : PluginViewAction {
		public const string ACTION = "AddLibrarySection";

		public AddLibrarySection(PluginView view) : base(view) {
			Icon = "plus-square-o"; ContainsInput = true; IsButton = true;
		}
		public override string Name { get { return ACTION; } }
		public override string Label { get { return "Add Library Container..."; } }
		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {
			var datastore = WEBSITE.Datastores.Get(req.AppId);
			if(datastore == null) { req.SetErrorMessage("Datastore not found."); return false; }
			// typeid and containerid are the field keys that Input defines below.
			var type = req.Request.QInt("typeid");
			var containerId = req.Request.QInt("containerid");
			var container = WEBSITE.PagesAPI().LibrarySections.Get(containerId);
			if(container == null) { req.SetErrorMessage("Container not found."); return false; }

			// A type value matching neither case falls through the switch and still returns true
			// with nothing added.
			switch((DatastoreLibrarySections.Types)type) {
				case Sitepages.CMS.DatastoreLibrarySections.Types.ForItems:
					datastore.PageSettings().LibrarySections.Add(container);
					break;
				case Sitepages.CMS.DatastoreLibrarySections.Types.ForBasePage:
					datastore.PageSettings().BasePageLibrarySections.Add(container);
					break;
			}
			return true;
		}
		public override Input Input(InstanceRequest<ArgyleFoxRequest> req) {
			Input input = new Input(); input.Title = this.Label;
			// Option values "1" and "0" are cast to DatastoreLibrarySections.Types in OnRequest,
			// so they must stay in step with that enum.
			var field = input.AddField("For which context?", InputFieldTypes.Choice, "typeid");
			field.AddOption("The Base Page", "1");
			field.AddOption("Each Individual Item", "0");

			var sections = input.AddField("Select Library Container", InputFieldTypes.Choice, "containerid");
			foreach(var container in WEBSITE.PagesAPI().LibrarySections.All.Values.OrderBy(L => L.Module).ThenBy(L => L.Section))
				sections.AddOption(container.Module + "/" + container.Section, container.Id.ToString());
			return input;
		}
	}

}
