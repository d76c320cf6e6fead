/*
 * Generic upsert request whose constructor calls ToData with the item typed as T. TypePopulator<T>
 * is therefore built for the concrete item type rather than the base class.
 */
using Selmelio.Core;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Upsert
{
    public class Request<T> : Request where T : CollectionImporterItem
    {
        public Request()
        {
        }

        public Request( 
            string databaseId, 
            string table, 
            T item
        ) : base( databaseId, table )
        {
            Record = item.ToData();
        }

        /// <summary>
        /// Posts the item to the given server and returns the new Id through newId, or null when
        /// the send fails.
        /// </summary>
        public static bool Send(
            string serverUrl, 
            string apiKey, 
            string databaseId, 
            string table, 
            T item, 
            out int? newId,
            out string errorMessage
        )
        {
            var request = new Request(databaseId, table, item);
            if (request.GetResponse(serverUrl, apiKey, out var response, out errorMessage) == false)
            {
                newId = null;
                return false;
            }
            newId = response.Id;
            return true;
        }
    }
}
