/*
 * Lists every installed plugin by name in a tab, with a reinstall action on each row. A static
 * item configuration tells the base tab how to describe each plugin.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Actions;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.InstanceConfigurationManager.Tabs
{
	public class Modules : PluginViewObjectTab<iPlugin>
	{
		public const string NAME = "Modules";
		public const string LABEL = "Modules";

		/// <summary>
		/// All instances of the tab share this configuration. Its three delegates give a plugin's
		/// Id, a constant type name, and the namespace of the plugin's runtime type.
		/// </summary>
		private static readonly ItemConfiguration<iPlugin> _Configuration = new (
					new Func<iPlugin, int>(p => p.Id) ,
					new Func<iPlugin, string>(p => "Selmelio.Sitepages.CMS.Plugin") ,
					new Func<iPlugin, string>(p => p.GetType().Namespace) 
		);

		public Modules(Instance req) : base(req, NAME, LABEL, _Configuration) 
		{ 
		}

		public override void Configure()
		{
			ObjectTable<SolriVanRequest, iPlugin> table = AddTable(() => WEBSITE.Plugins.All.OrderBy(p => p.Name));
			
			table.Columns.Add("Module", (p) => p.Name);
			table.Columns.AddAction(typeof(Reinstall));
		}
	}
}
