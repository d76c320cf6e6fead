using System.Reflection;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.FontAwesome;

/// <summary>
/// Serves the Font Awesome module's resources.
/// </summary>
public class ResourceController : EngineModuleResourceController {
	/// <summary>
	/// The root directory of this module's resources.
	/// </summary>
	public const string ResourcePath = "/functions/modules/fontawesome";

	/// <summary>
	/// The location of the definitions file. The definitions file contains data
	/// about all possible icons.
	/// </summary>
	public const string IconsDefinitionsPath = "/functions/modules/fontawesome/icons.json";

	/// <summary>
	/// Serves the Font Awesome module's resources.
	/// </summary>
	public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath) { }
	/// <summary>
	/// Headers should be loaded for this module.
	/// </summary>
	public override bool AddPageHeaders { get { return true; } }

	// Add support for web delivered resources.
	public override string MapResource() => 
		"Selmelio.Module.FontAwesome.Resources.map.json";
}
