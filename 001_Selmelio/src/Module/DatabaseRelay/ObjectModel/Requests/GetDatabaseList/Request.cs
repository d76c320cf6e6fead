/*
 * Fetches the list of databases a server offers. Get builds a Request from the server URL and API
 * key, and GetResponse posts it through SolriVanAPIRequest under Response.Action. The returned
 * Databases array is handed back, and an empty list counts as failure. Deserialize rebuilds a
 * Request from JSON.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.GetDatabaseList
{
    public class Request : iSerializable
    {
        /// <summary>
        /// JsonIgnore keeps the URL and key out of the posted JSON body. Because they are get-only,
        /// a Request rebuilt by Deserialize has them null.
        /// </summary>
        [JsonIgnore]
        private string ServerUrl { get; }
        [JsonIgnore]
        private string APIKey { get; }

        public Request()
        {
        }
        public Request( 
            string serverUrl, 
            string apiKey 
        )
        {
            ServerUrl = serverUrl;
            APIKey = apiKey;
        }

        private bool IsValid( out string errorMessage)
        {
            errorMessage = null;
            return true;
        }
        /// <summary>
        /// Any exception comes back as false with the exception message. This includes the null
        /// reference thrown when the JSON text is null and IsValid is then called on a null result.
        /// </summary>
        public static bool Deserialize( string json, out Request data, out string errorMessage)
        {
            try
            {
                data = JsonConvert.DeserializeObject< Request >( json );
                return data.IsValid( out errorMessage );
            }
            catch(Exception e)
            {
                data = default;
                errorMessage = e.Message;
                return false;
            }
        }
        public Response ToResponse( IEnumerable<Database> databases )
        {
            return new Response( 
                databases
            );
        }

        public bool GetResponse(
            out Response data, 
            out string errorMessage
        ) 
        {
            var request = new SolriVanAPIRequest<Response>(
                ServerUrl, 
                APIKey, 
                Response.Action,
                this);
            request.Method = Curl.Methods.Post;
            return request.Send( out data, out errorMessage );
        }
        public static bool Get(
            string serverUrl,
            string apiKey,
            out Database[] data,
            out string errorMessage
        )
        {
            var request = new Request(
                serverUrl,
                apiKey
            );
            if (request.GetResponse(out var response, out errorMessage) == false)
            {
                data = null;
                return false;
            }
            // Assigned before the emptiness check, so the caller receives the empty array along
            // with false.
            data = response.Databases;
            if( response.Databases.Length == 0 )
            {
                errorMessage = "This server has no available databases";
                return false;
            }
            return true;
        }
    }
}
