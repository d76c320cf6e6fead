using Selmelio.Core;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// A call of an action of another site's API server, under the back office's name for it.
    /// </summary>
    public class ArgyleFoxAPIRequest<TResponse> : SolriVanAPIRequest<TResponse> where TResponse : class
    {
        public ArgyleFoxAPIRequest(string serverUrl, string apiKey, string action, object body) : base(serverUrl, apiKey, action, body)
        {
        }
    }
}
