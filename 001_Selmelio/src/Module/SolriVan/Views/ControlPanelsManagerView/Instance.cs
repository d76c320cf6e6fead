/*
 * Defines the control-panels-manager plugin view and the instance it builds for each request. The
 * view registers the Reset and AddGroup actions, and each Instance sets a fixed title and adds a
 * single Groups tab.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.ControlPanelsManagerView
{
	public class Instance : PluginViewInstance {
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field) {
		}
		public override void Configure() {
			Title = "Control Panels Manager";
			// The Groups tab gets this instance, so it sees the same spid, id and field that
			// CreateInstance passed in.
			Tabs.Add(new Tabs.Groups(this));
		}
	}

	public class ControlPanelManagerView : PluginView {
		internal const string Name = "control-panels-manager";
		public ControlPanelManagerView(iWebsite website) : base(website) { }
		public override string Module => "argylefox";
		public override string Section => Name;

		public override void Configure() {
			AddAction(new Actions.Reset(this));
			AddAction(new Actions.AddGroup(this));
		}

		/// <summary>
		/// The spid, id and field arguments go unchanged to the base instance constructor.
		/// </summary>
		public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
	}
}
