using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A collection of search terms for all pages.
    /// </summary>
    public class PagesSearchTerms : OfItems<PageSearchTerm, PageSearchTerm.Model>
    {
        #region Constructors

        /// <summary>
        /// A collection of search terms for all pages.
        /// </summary>
        /// <param name="api"></param>
        public PagesSearchTerms(API api) : base(api.WEBSITE, "pages-searchterms")
        {
            // Kept so this collection can reach the rest of the Pages API. The base class itself
            // only receives the website and the "pages-searchterms" datastore name.
            this.API = api;
        }

        private API API { get; }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="datastoreItem">The database item.</param>
        /// <returns>A search term for a page.</returns>
        public override PageSearchTerm CreateInstance(DatastoreItem datastoreItem) => new (datastoreItem);

        #endregion
    }
}
