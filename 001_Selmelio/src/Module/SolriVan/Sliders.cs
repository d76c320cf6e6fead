/*
 * Registers the built-in admin and settings buttons on a Slider and triggers its hooks, once until
 * DeDupe clears the CodeBasedIsAdded flag. Get runs that registration if needed and then returns a
 * new Slider. OnStartup only triggers hooks on a new Slider and adds no sections. Sections, Groups
 * and the logger are each built lazily on first use.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public class Sliders
{
    private ArgyleFox ARGYLEFOX { get; }
    private iWebsite WEBSITE => ARGYLEFOX.WEBSITE;


    #region SECTIONS
    Lazy<SliderGroupsSections> _Sections { get; }
    public SliderGroupsSections Sections => _Sections.Value;
    #endregion

    #region GROUPS
    Lazy<SlidersGroups> _Groups { get; }
    public SlidersGroups Groups => _Groups.Value;
    #endregion

    #region REGISTERATION
    /// <summary>
    /// Shared guard for registration: AddAllCodeBasedSliderComponents sets it, Get reads it and
    /// DeDupe clears it.
    /// </summary>
    bool CodeBasedIsAdded { get; set; }
    public async Task AddAllCodeBasedSliderComponents()
    {
        if (CodeBasedIsAdded) return;
        // Set before any awaited work, so a second call made while hooks are still running returns
        // at once, and the flag stays true even if the hooks fail.
        CodeBasedIsAdded = true;

        var result = new Slider(ARGYLEFOX);

        AddAdminSectionTo(result);
        AddSettingsSectionTo(result);

        await TriggerHooksTo(result);
    }

    public async Task<Slider> Get()
    {
        if (!CodeBasedIsAdded)
        {
            await AddAllCodeBasedSliderComponents();
        }
        // This is a new instance, not the Slider that was configured during registration.
        return new Slider(ARGYLEFOX);
    }

    private void AddAdminSectionTo(Slider slider)
    {
        // The ?. skips field creation when the "spids-label" datastore is missing.
        WEBSITE.Datastores.Get("spids-label")?.Fields().GetOrCreate("datastoresmanager", "Datastores Manager", "app", "datastores-manager");


        // Adds the super admin role to the admin section and removes the users role from it.
        slider.AdminSettings.AddSecurityRole<SuperAdminRole>();
        slider.AdminSettings.RemoveSecurityRole<UsersRole>();


        slider.AdminSettings.Buttons.AddAction("Clear Cache", "power-off", "restart");

        slider.AdminSettings.Buttons.AddAction("Re-Install Everything", "code", "first-run");

        slider.AdminSettings.Buttons.AddEditButton("Datastores Manager", "spids-label", -1, "server");

        slider.AdminSettings.Buttons.AddEditButton("Control Panels Manager", "system-slider-groups-label", -1, "list-alt");

        slider.AdminSettings.Buttons.AddEditButton("Users Manager", "system-groups-label", -1, "users");
    }

    private void AddSettingsSectionTo(Slider slider)
    {
        slider.Settings.Buttons.AddAction("Clear Cache", "power-off", "restart");
        // This edit button opens the settings record by its Id.
        slider.Settings.Buttons.AddEditButton("Settings", "cms-settings", ARGYLEFOX.Settings.Id, "sliders");
    }
    #endregion

    public Sliders(ArgyleFox argyleFox)
    {
        ARGYLEFOX = argyleFox;
        _Logger = WEBSITE.GetConsoleLogger(this);
        _Sections = ApplicationExtensions.GetLazy(() => new SliderGroupsSections(ARGYLEFOX));
        _Groups = ApplicationExtensions.GetLazy(() => new SlidersGroups(ARGYLEFOX));
    }

    public Task OnStartup()
    {
        Slider result = new(ARGYLEFOX);
        return result.TriggerHooks();
    }

    private async Task TriggerHooksTo(Slider slider)
    {
        try
        {
            await slider.TriggerHooks();
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so registration still completes for the
            // caller.
            Logger.Important(ex);
            // Since this is first run stuff, just log the error and exit gracefully
        }
    }

    Lazy<ConsoleLogger> _Logger;
    ConsoleLogger Logger => _Logger.Value;

    public void DeDupe(ArgyleFoxRequest req)
    {
        // Groups with an empty machine name are skipped; clearing the flag afterwards makes the
        // next Get run registration again.
        foreach(SliderGroup g in Groups.All.Values.Where(g => !g.MachineName.IsEmpty()))
        {
            g.DeDupe();
        }

        CodeBasedIsAdded = false;
        // No toast is added when req is null.
        req?.AddToastResponse("Sliders Have Been Reset.");
    }
}
