/*
 * Builds module folder paths under a fixed root, e.g. ModuleFolder("blog") gives
 * "/functions/modules/blog".
 */
namespace Selmelio.Sitepages.CMS
{
    public class Config
    {
        public const string ModuleRoot = "/functions/modules";

        public Config(iWebsite website)
        {
        }

        public static string ModuleFolder(string module)
        {
            return $"{ModuleRoot}/{module}";
        }
	}
}
