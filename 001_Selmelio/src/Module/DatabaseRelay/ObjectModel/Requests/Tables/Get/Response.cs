/*
 * Reply to the table request. Action names the endpoint, and Records holds one string-keyed
 * dictionary per row, stored as given without copying.
 */
using System;
using Selmelio.Core;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Tables.Get
{
    public class Response : iSerializable
    {
        public const string Action = "databaserelay-table-get";

        public Response()
        {
        }
        public Response( 
            System.Collections.Generic.Dictionary<string, string>[] records 
        )
        {
            Records = records;
        }

        public System.Collections.Generic.Dictionary<string, string>[] Records { get; set; }
    }
}
