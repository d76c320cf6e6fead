/*
 * Builds the page for one slider group. Configure looks the group up by AppId and, when it is
 * found, titles the page with the group's name, adds the Sections tab and adds the group's
 * security tabs.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.ControlPanelGroupManagerView
{
    /// <summary>Represents an instanced use of the control panel group manager view.</summary>
    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }

        /// <summary>Configures this instance.</summary>
        public override void Configure()
        {
            if (!WEBSITE.SolriVanAPI().Sliders.Groups.Get(AppId, out var group))
            {
                Title = "Error: Slider Group not found. id=" + AppId;
                // For a missing group only the error title is set, and no tabs are added.
                return;
            }

            Title = group.Name;
            SubTitles.Add("Slider Manager");

            Tabs.Add(new Tabs.Sections(this, group));

            AddSecurityTabs(group);
        }
    }
}
