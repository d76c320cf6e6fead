/*
 * Requests rows of one table from a database relay server. The static Get overloads build a
 * Request, and GetResponse posts it as JSON through SolriVanAPIRequest under Response.Action. The
 * Records dictionaries then come back to the caller. The paged overloads also set StartingId,
 * Limit and optionally Where. ServerUrl and APIKey are kept out of the JSON body and are set only
 * by the four-argument constructor.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Tables.Get
{
    public class Request : iSerializable
    {
        [JsonIgnore]
        private string ServerUrl { get; }
        [JsonIgnore]
        private string APIKey { get; }

        /// <summary>
        /// Defaults to "ID", but every Get overload assigns the caller's idField over it, even when
        /// that value is null.
        /// </summary>
        public string IdField { get; set; } = "ID";
        
        /// <summary>
        /// Serialized with the request and defaults to 1.
        /// </summary>
        public int LoggingInterval { get; set; } = 1;
        public Request() { }
        /// <summary>
        /// Leaves ServerUrl and APIKey unset, because those get-only properties are assigned only
        /// in the four-argument constructor.
        /// </summary>
        public Request(
            string databaseId, 
            string table
        )
        {
            DatabaseId = databaseId;
            Table = table;
        }
        public Request( 
            string serverUrl, 
            string apiKey,
            string databaseId, 
            string table 
        ) : this( databaseId, table )
        {
            ServerUrl = serverUrl;
            APIKey = apiKey;
        }

        public string DatabaseId { get; set; }
        public string Table { get; set; }
        /// <summary>
        /// Stays null in the unpaged Get overload; the paged overloads fill it together with Limit.
        /// </summary>
        public int? StartingId { get; set; }
        public int Limit { get; set; }
        public string Where { get; set; }

        private bool IsValid( out string errorMessage)
        {
            errorMessage = null;
            return true;
        }
        /// <summary>
        /// Exceptions are turned into false with the exception message. This includes a null result
        /// when the JSON text is null.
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
        public Response ToResponse(
            Dictionary<string, string>[] records
        )
        {
            return new Response( 
                records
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

        /// <summary>
        /// Unpaged overload: StartingId stays null, Limit stays 0 and Where stays null.
        /// </summary>
        public static bool Get(
            string serverUrl,
            string apiKey,
            string databaseId,
            string tableName,
            string idField,
            out Dictionary<string, string>[] data,
            out string errorMessage
        )
        {
            var request = new Request(
                serverUrl,
                apiKey,
                databaseId,
                tableName
            )
            {
                IdField = idField
            };
            if (request.GetResponse(out var response, out errorMessage) == false)
            {
                data = null;
                return false;
            }
            data = response.Records;
            return true;
        }
        /// <summary>
        /// Passes a null where clause on to the full overload.
        /// </summary>
        public static bool Get(
            string serverUrl,
            string apiKey,
            string databaseId,
            string tableName,
            string idField,
            int startingId,
            int perPage,
            out Dictionary<string, string>[] data,
            out string errorMessage
        )
        {
            return Get(serverUrl, apiKey, databaseId, tableName, idField, startingId, perPage, null, out data, out errorMessage);
        }
        /// <summary>
        /// For example, startingId 500 and perPage 1000 with a null where produce a posted body
        /// with StartingId 500, Limit 1000, the given IdField and a null Where.
        /// </summary>
        public static bool Get(
            string serverUrl,
            string apiKey,
            string databaseId,
            string tableName,
            string idField,
            int startingId,
            int perPage,
            string where,
            out Dictionary<string, string>[] data,
            out string errorMessage
        )
        {
            var request = new Request(
                serverUrl,
                apiKey,
                databaseId,
                tableName
            )
            {
                StartingId = startingId,
                Limit = perPage,
                IdField = idField,
                Where = where
            };
            // On failure data is null and errorMessage comes from the send. On success Records is
            // passed through as it is, with no copy.
            if (request.GetResponse(out var response, out errorMessage) == false)
            {
                data = null;
                return false;
            }
            data = response.Records;
            return true;
        }
    }
}
