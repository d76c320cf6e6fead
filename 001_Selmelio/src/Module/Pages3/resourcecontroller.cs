/*
 * Serves the Pages3 module's resources from this assembly under its resource path, using the named
 * map file. It adds no page headers and installs the font styles when configured. The constants
 * give the shared resource, style definition and Sass file paths.
 */
using Selmelio.Sitepages.CMS;
using System.Reflection;

namespace Selmelio.Module.Pages3
{
	public class ResourceController : EngineModuleResourceController
	{
		public const string ResourcePath = "/functions/modules/pages3";
		public const string SassDefinitionsPath = "/functions/modules/pages3/www/style.json";
		public const string FoundationPath = "/functions/modules/pages3/sass/foundation.scss";
		public const string MinimumFoundationPath = "/functions/modules/pages3/sass/minimum-foundation.scss";

		public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath) { }

		public override bool AddPageHeaders => false;
		public override string MapResource() => "Selmelio.Module.Pages3.Resources.map.json";

		public override void Configure()
		{
			WEBSITE.PagesAPI().FontStyles.Install();
		}
	}
}
