using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

/// <summary>
/// The do module plugin is not currently being utilized.
/// </summary>
public class Plugin : Sitepages.CMS.Plugin
{
    /// <summary>
    /// Instantiated for access to a website object.
    /// </summary>
    /// <param name="website"></param>
    public Plugin(Sitepages.CMS.iWebsite website) : base(website) 
    {
    }
}
