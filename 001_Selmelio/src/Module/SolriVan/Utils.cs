/*
 * Keeps the SolriVan instance passed in at construction, alongside the MODULE_ constant.
 */
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    public class Utils
    {
        public const string MODULE_ = "cmsv2";

        public Utils(SolriVan fSolriVan)
        {
            SOLRIVAN = fSolriVan;
        }

        private SolriVan SOLRIVAN { get; }
    }
}
