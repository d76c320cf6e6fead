/*
 * Inserts or updates one record through a database relay server. The constructor that takes an
 * item serializes it with ToData into Record. Send posts the Request through SolriVanAPIRequest
 * under Response.Action and returns the Id from the reply. Unlike the other requests, the server
 * URL and API key are passed to GetResponse rather than stored, so they never sit on the
 * serialized object.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Upsert
{
    public class Request : iSerializable
    {
        /// <summary>
        /// Static, so a single setting is shared by every Request in the process.
        /// </summary>
        public static bool IsLoggingEnabled { get; set; } = false;

        public Request() { }
        public Request(
            string databaseId, 
            string table
        )
        {
            DatabaseId = databaseId;
            Table = table;
        }
        /// <summary>
        /// Here ToData runs with T inferred as CollectionImporterItem. The populator is therefore
        /// built for the declared base type, not the item's runtime type.
        /// </summary>
        public Request(
            string databaseId,
            string table,
            CollectionImporterItem item
        ) : this( databaseId, table )
        {
            Record = item.ToData();
        }


        public string DatabaseId { get; set; }
        public string Table { get; set; }
        public Dictionary<string, string> Record { get; set; }

        private bool IsValid( out string errorMessage)
        {
            errorMessage = null;
            return true;
        }
        /// <summary>
        /// A null JSON text makes IsValid throw on the null result, and the catch turns that into
        /// false with the message.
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
            int newId, 
            bool isSuccessful, 
            string errorMessage
        )
        {
            return new Response( 
                newId,
                isSuccessful, 
                errorMessage
            );
        }

        public bool GetResponse(
            string serverUrl,
            string apiKey,
            out Response data, 
            out string errorMessage
        ) 
        {
            var request = new SolriVanAPIRequest<Response>(
                serverUrl, 
                apiKey,
                Response.Action,
                this);
            request.Method = Curl.Methods.Post;
            return request.Send( out data, out errorMessage );
        }

        /// <summary>
        /// newId is null when the send fails and holds the reply's Id otherwise.
        /// </summary>
        public static bool Send(
            string serverUrl,
            string apiKey,
            string databaseId,
            string table,
            CollectionImporterItem item,
            out int? newId,
            out string errorMessage
        )
        {
            var request = new Request( databaseId, table, item );
            if( request.GetResponse( serverUrl, apiKey, out var response, out errorMessage ) == false )
            {
                newId = null;
                return false;
            }
            newId = response.Id;
            return true;
        }
    }
}
