/*
 * Runs one-time upgrade steps when the plugin first runs, removing an old script file and renaming
 * a settings section, then lets the base class complete its own first-run work.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan;

public class Plugin : global::Selmelio.Sitepages.CMS.Plugin
{
    public Plugin(global::Selmelio.Sitepages.CMS.iWebsite website) : base(website)
    {
    }

    public override void OnFirstRun()
    {
        //Delete the old cmsApp.js file
        WEBSITE.FILESYSTEM.deleteFile("/files/cmsv2/cmsApp.js");

        // Update Admin Settings section to System Settings section
        UpgradeSliderSectionNames();

        base.OnFirstRun();
    }
    private void UpgradeSliderSectionNames()
    {
        // Only a section still named "Admin Settings" is renamed, so any other name is left alone.
        if (APIExtensions.SolriVanAPI(WEBSITE).Sliders.Sections.AdminSettings.Name.IsSameAs("Admin Settings"))
        {
            APIExtensions.SolriVanAPI(WEBSITE).Sliders.Sections.AdminSettings.Name = "System Settings";
        }
    }
}
