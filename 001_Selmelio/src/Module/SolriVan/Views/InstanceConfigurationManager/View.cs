/*
 * Registers the instance configuration manager as a plugin view. It reports its module and section
 * keys, registers three view-level actions in Configure, and gives each request an Instance that
 * builds the tabs.
 */
using Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager
{
        public class View : PluginView
        {
                /// <summary>
                /// Returned as Section, so the section key and this name always match.
                /// </summary>
                public const string Name = "webconfig-manager";

                public View(iWebsite website) : base(website)
                {
                }

				/// <summary>
				/// The module key is WebConfig, not solrivan, though the view lives in this plugin.
				/// </summary>
				public override string Module { get { return "WebConfig"; } }

				public override string Section { get { return Name; } }

				public override void Configure()
                {
                        AddAction(new Reinstall(this));
                        AddAction(new DeleteOldExceptions(this));
                        AddAction(new ChangeMode(this));
                }

                /// <summary>
                /// Each request gets this manager's own Instance, which carries the exceptions and
                /// modules tabs.
                /// </summary>
                public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field)
                {
                        return new Instance(this, spid, id, field);
                }
        }
}
