using Selmelio.Sitepages.CMS;
using System.Reflection;

namespace Selmelio.Module.Do;

/// <summary>
/// Instantiated automatically to load module resources stored as embedded resources.
/// </summary>
public class ResourceController : EngineModuleResourceController
{
    /// <summary>
    /// The resource path for the module resources
    /// </summary>
    public const string ResourcePath = "/functions/modules/do";

    /// <summary>
    /// Instantiated automatically to load module resources stored as embedded resources.
    /// </summary>
    /// <param name="website"></param>
    public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath)
    {
    }

    /// <summary>
    /// Does not add any page headers.
    /// </summary>
    public override bool AddPageHeaders => false;

    /// <summary>
    /// The embedded resource map file for this assembly
    /// </summary>
    /// <returns></returns>
    public override string MapResource()
    {
        // The name of the embedded resource map within this assembly.
        return @"Selmelio.Module.Do.Resources.map.json";
    }
}
