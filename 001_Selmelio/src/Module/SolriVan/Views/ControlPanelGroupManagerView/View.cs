/*
 * Declares the slider group manager under the "solrivan" module and the
 * "control-panel-group-manager" section, registers the SortByName action and creates an Instance
 * for each use.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.ControlPanelGroupManagerView
{
    /// <summary>Represents the control panel group manager view.</summary>
    public class View : PluginView
    {
        public View(iWebsite website) : base(website)
        {
        }

        public override string Module => "solrivan";

        public override string Section => "control-panel-group-manager";

        public override void Configure()
        {
            AddAction(new Actions.SortByName(this));
        }

        /// <summary>
        /// Each call returns a new Instance carrying the spid, id and field it was given.
        /// </summary>
        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field)
            => new Instance(this, spid, id, field);
    }
}
