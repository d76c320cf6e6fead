using Selmelio.Core;
using System.Threading.Tasks;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// A plugin type that answers site searches. Searchers lists every non-abstract plugin type
    /// that has this interface and creates it with the website as its only argument.
    /// </summary>
    public interface iSearcher
    {
        string Key { get; }
        string Title { get; }
        Task<AsyncResult<SearcherResult>> Search(SearchRequest req);
    }
}
