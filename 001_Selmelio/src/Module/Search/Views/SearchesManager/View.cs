/*
 * Defines the search module's manager view, which puts a keyword-page publishing action on its
 * toolbar and builds the instance that shows it under the title "Searches Manager".
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Search.Views.SearchesManager
{
    /// <summary>
    /// The search module's manager: its toolbar publishes the keyword pages.
    /// </summary>
    public class View : PluginView
    {
        /// <summary>
        /// The search Hooks give this name to the control panel's management button, so it must
        /// match what that button opens.
        /// </summary>
        public const string Name = "searches-manager";

        public View(iWebsite website) : base(website)
        {
        }

        public override string Module => API.Module;
        public override string Section => Name;

        public override void Configure()
        {
            AddAction(new Actions.PublishKeywordPages(this));
        }

        /// <summary>
        /// Passes the spid, id and field on to a new Instance.
        /// </summary>
        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
    }

    public class Instance : PluginViewInstance
    {
        public Instance(View view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }

        public override void Configure()
        {
            Title = "Searches Manager";
        }
    }
}
