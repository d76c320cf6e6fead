using Selmelio.Core;
using Selmelio.Module.APIServer;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;
using System.Linq;
using Requests = Selmelio.Module.DatabaseRelay.ObjectModel.Requests;

namespace Selmelio.Module.DatabaseRelay.Server
{
    /// <summary>
    /// The relay's actions, served by the API server from the databases this website offers. The
    /// JSON of a request is read as the API request of its version gives it (version 1 in the form
    /// field "data", version 2 in the body); the answer is the request class's response, its
    /// properties beside the status, as the relay's clients read a reply.
    /// </summary>
    public class Hooks : WebsiteHooks
    {
        private API API => WEBSITE.DatabaseRelayServerAPI();

        public Hooks(iWebsite website) : base(website) { }

        [APIRequest(Requests.GetDatabaseList.Response.Action, typeof(Capabilities.GetDatabaseList))]
        public void OnGetDatabaseList(APIRequest req)
        {
            if (!req.GetData<Requests.GetDatabaseList.Request>(out var data, out var errorMessage))
            { req.SetErrorMessage(errorMessage); return; }

            Answer(req, data.ToResponse(API.Databases.All.Values.OrderBy(i => i.Id)
                .Select(i => new Requests.GetDatabaseList.Database { Name = i.Name, Id = i.Id.ToString() })));
        }

        /// <summary>
        /// The rows in the order of the id field, from StartingId on and at most Limit of them (all
        /// with 0), filtered by Where when it is given.
        /// </summary>
        [APIRequest(Requests.Tables.Get.Response.Action, typeof(Capabilities.ReadTables))]
        public void OnTableGet(APIRequest req)
        {
            if (!req.GetData<Requests.Tables.Get.Request>(out var data, out var errorMessage)
                || !GetTable(data.DatabaseId, data.Table, false, out var table, out errorMessage))
            { req.SetErrorMessage(errorMessage); return; }
            if (!table.Columns.All.ContainsKey(data.IdField))
            { req.SetErrorMessage($"The table [{data.Table}] has no column [{data.IdField}]"); return; }

            var filters = new List<string>();
            if (data.StartingId != null) filters.Add($"{data.IdField} >= @startingid");
            if (data.Where.IsNotEmpty()) filters.Add($"({data.Where})");
            var select = new Selmelio.Database.SqlStatements.Select(table) { Where = filters.Join(" and "), OrderBy = data.IdField, Limit = data.Limit };
            var parameters = data.StartingId == null ? null : new Dictionary<string, string> { ["startingid"] = data.StartingId.ToString() };
            if (!table.Database.Select(table.Database.ToString(select), parameters, false, out var rows, out errorMessage))
            { req.SetErrorMessage(errorMessage); return; }

            Answer(req, data.ToResponse(rows));
        }

        /// <summary>
        /// Updates the row whose id the record holds, or else inserts the record (keeping an id it
        /// gives); a table or column that is missing is made. The answer holds the row's id.
        /// </summary>
        [APIRequest(Requests.Upsert.Response.Action, typeof(Capabilities.UpsertRecords))]
        public void OnUpsert(APIRequest req)
        {
            if (!req.GetData<Requests.Upsert.Request>(out var data, out var errorMessage)
                || !GetTable(data.DatabaseId, data.Table, true, out var table, out errorMessage))
            { req.SetErrorMessage(errorMessage); return; }

            var record = data.Record ?? new Dictionary<string, string>();
            var id = record.FirstOrDefault(i => i.Key.IsSameAs(table.IdField)).Value.ToInteger();
            var isSuccessful = table.Records.Get(id, out var row)
                ? row.Update(record, false, out errorMessage)
                : table.Insert(record, id > 0, out row, out errorMessage);

            Answer(req, data.ToResponse(isSuccessful ? row.Id : 0, isSuccessful, errorMessage));
            if (!isSuccessful) { req.SetErrorMessage(errorMessage); }
        }

        /// <summary>
        /// A table of an offered database, by the id of its item in Databases; with create, a
        /// table the database lacks is made.
        /// </summary>
        private bool GetTable(string databaseId, string name, bool create, out Selmelio.Database.DatabaseTable table, out string errorMessage)
        {
            table = null;
            if (!API.Databases.Get(databaseId.ToInteger(), out var database))
            {
                errorMessage = $"The database [{databaseId}] is not offered";
                return false;
            }
            if (name.IsNotEmpty())
            {
                table = create ? database.Source.Tables.GetOrCreate(name) : database.Source.Tables.Get(name);
            }
            errorMessage = table == null ? $"The table [{name}] was not found" : null;
            return table != null;
        }

        /// <summary>
        /// Puts each property of the response at the top of the reply.
        /// </summary>
        private static void Answer(APIRequest req, iSerializable response)
        {
            foreach (var property in response.GetType().GetProperties())
            {
                req[property.Name] = property.GetValue(response);
            }
        }
    } // Hooks
}
