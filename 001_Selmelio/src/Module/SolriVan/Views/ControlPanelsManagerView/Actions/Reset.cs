/*
 * Offers a button, with no input form, that calls DeDupe on the slider data with the current
 * request and then reports success.
 */
using System;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.ControlPanelsManagerView.Actions {
	public class Reset : PluginViewAction {

		public new const string ACTION = "reset";

		public Reset(PluginView view) : base(view) {
			Icon = "recycle";
			ContainsInput = false;
			IsButton = true;
		}

		public override string Name => ACTION;
		public override string Label => "Remove Duplicates...";



		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {

			// The request itself is handed to DeDupe, and the action returns true once DeDupe
			// returns, with no further check.
			WEBSITE.ArgyleFoxAPI().Sliders.DeDupe(req.Request);
			return true;
		}


	}

}
