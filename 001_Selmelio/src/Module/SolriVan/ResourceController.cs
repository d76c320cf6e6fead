/*
 * Serves the module's embedded resources from the executing assembly under ResourcePath. The
 * resource map is read from the embedded map.json, and no page headers are added.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Reflection;

namespace Selmelio.Module.SolriVan
{
    public class ResourceController : EngineModuleResourceController
    {
        #region Constructors

        public ResourceController(iWebsite website) : base(website, Assembly.GetExecutingAssembly(), ResourcePath)
        {
        }

        #endregion Constructors

        #region Methods

        public override bool AddPageHeaders
        {
            get
            {
                return false;
            }
        }

        public const string ResourcePath = "/functions/modules/solrivan";

        public override string MapResource()
        {
            return "Selmelio.Module.SolriVan.Resources.map.json";
        }

        /// <summary>
        /// The login page's logo and favicon are served through remote actions, not as files under
        /// ResourcePath.
        /// </summary>
        public const string LogoUrl = "/remote/?action=cms-login-page-logo";
        public const string FavIconUrl = "/remote/?action=cms-login-page-favicon";

        #endregion Methods
    }
}
