using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using System.Collections.Concurrent;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The search terms for a page.
    /// </summary>
    public class PageSearchTerms : OfItemsCategory<Page, PageSearchTerm, PageSearchTerm.Model>
    {
        #region Constructors

        /// <summary>
        /// The search terms for a page.
        /// </summary>
        /// <param name="parent">The page instance.</param>
        public PageSearchTerms(Page parent) : base(parent, parent.API.Pages.SearchTerms, "pageid")
        {
            // The word list is computed on first read and kept in the cache registered here, so
            // changes to Displayable only appear once that cache is refreshed.
            this._WordsToSearch = AddCacheable(WordsToSearchGetter);
        }

        #endregion

        #region Cached

        private Cached<string[]> _WordsToSearch { get; }

        #endregion

        #region Public

        /// <summary>
        /// The individual words which need to be parsed as a search request.
        /// </summary>
        public string[] WordsToSearch => _WordsToSearch.Value;

        #endregion

        #region Private

        /// <summary>
        /// Each displayable search term contributes its Name as one word. No terms give an empty
        /// array, and a repeated name stays repeated.
        /// </summary>
        private string[] WordsToSearchGetter() => Displayable.Select(i => i.Name).ToArray();

        #endregion
    }
}
