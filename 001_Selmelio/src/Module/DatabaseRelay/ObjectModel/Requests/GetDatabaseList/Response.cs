/*
 * Reply to the database-list request. Action names the endpoint the request posts to, and the
 * constructor copies the given sequence into the Databases array.
 */
using System;
using System.Linq;
using Selmelio.Core;

namespace Selmelio.Module.DatabaseRelay.ObjectModel.Requests.GetDatabaseList
{
    public class Response : iSerializable
    {
        public const string Action = "databaserelay-databases-get";

        public Response()
        {
        }
        public Response( System.Collections.Generic.IEnumerable<Database> databases )
        {
            Databases = databases.ToArray();
        }

        public Database[] Databases { get; set; }
    }
}
