/*
 * Website-bound capability that adds only a description announcing Ajax file uploads.
 */
using Selmelio.Core;
using Selmelio.Module.APIServer;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Capabilities
{
    public class UploadFile : Capability
    {
        public UploadFile(iWebsite website) : base(website)
        {
        }
        public override string Description() => "Ajax: Allows uploading of files";
    }
}
