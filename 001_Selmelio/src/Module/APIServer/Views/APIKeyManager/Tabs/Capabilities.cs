/*
 * Tab in the API key manager that lists every capability the API server knows, each with a toggle
 * showing whether the parent key allows it. Rows are sorted by description. The toggle's state is
 * read from the key's Capabilities set. Flipping it calls OnToggle, which logs the change and then
 * allows or disallows that capability on the key.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.APIServer.Views.APIServerManager.Tabs;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIKeyManager.Tabs
{
    public class Capabilities : PluginViewObjectTab<Capability>
    {
        public Capabilities(Instance req, APIKey parent) : base(req, NAME, LABEL, Capability.ItemConfiguration)
        {
            Icon = "get-pocket";
            Parent = parent;
            // This replaces the LABEL passed to the base, so the tab heading carries the key's
            // capability access mode label.
            Label = $"{NAME} {parent.CapabilitiesAccessMode.ToLabel()}";
        }

        APIKey Parent { get; }


        public const string NAME = "Capabilities";
        public const string LABEL = "Capabilities";


        public override void Configure()
        {
            string allowedMode = $"{Parent.CapabilitiesAccessMode.ToLabel()}?";

            var table = AddTable(() => APIExtensions.APIServerAPI(WEBSITE).Capabilities.All.Values.OrderBy(p => p.Description()));

            table.Columns.Add("Name", i => i.Description()).LeftTextAlignment().OrderBy(false);
            // The toggle state is asked of Parent.Capabilities for each row, so it reflects the
            // key's current setting rather than a stored copy.
            table.Columns.AddToggleButton("Allowed?", OnToggle, i => Parent.Capabilities.IsAllowed(i)).SetWidth(60);
        }

        void OnToggle(Capability item, bool newState)
        {
            ConsoleLogger.Important(WEBSITE, GetType(), $"OnToggle: {item.Description()} {newState}");

            // true adds the capability to the key's allowed set and false removes it.
            if (newState) 
                Parent.Capabilities.Allow(item);
            else 
                Parent.Capabilities.Disallow(item);
        }
    }
}
