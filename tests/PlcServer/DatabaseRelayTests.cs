/*
 * Signs in to the back office, creates an API key holding the relay's three capabilities, and then
 * drives the relay over HTTP with the relay's own request classes. The empty case is checked
 * first. The program is then stopped so a database offer can be written straight into its table,
 * and restarted, so every later call sees exactly one offered database. Rows are upserted, paged
 * by id, filtered by a where clause, read through the version-2 route, and requested with an
 * unknown database and an invalid token. A back office datastore with a database field then
 * searches for the offer. All calls run first and every assertion follows at the end.
 */
using Selmelio.Module.DatabaseRelay.ObjectModel;
using GetDatabaseList = Selmelio.Module.DatabaseRelay.ObjectModel.Requests.GetDatabaseList;
using Tables = Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Tables;
using Upsert = Selmelio.Module.DatabaseRelay.ObjectModel.Requests.Upsert;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The database relay answered by the program itself, called with the relay's own request classes
/// as another site calls it.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class DatabaseRelayTests(PlcServerProgram program)
{
    /// <summary>
    /// Every relay request goes to this fixed local address, so the program has to be listening on
    /// it.
    /// </summary>
    private const string Url = "http://127.0.0.1:8000";

    /// <summary>
    /// The row type sent to the upsert. Sent with the default Id of 0, it adds a row and returns a
    /// new positive id. Sent with an existing Id, the assertions expect that same row to be updated
    /// and its id returned.
    /// </summary>
    public class Press : CollectionImporterItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Line { get; set; }
        public override int GetId() => Id;
    }

    [Fact]
    public async Task The_relay_lists_the_offered_database_and_reads_and_upserts_its_rows()
    {
        var views = await SignIn(program);
        // Each short name is prefixed with the server capabilities namespace, so the key carries
        // exactly these three full names.
        var capabilities = new[] { "GetDatabaseList", "ReadTables", "UpsertRecords" }.Select(c => "Selmelio.Module.DatabaseRelay.Server.Capabilities." + c).ToArray();
        var (_, token) = await APIServerKeys.Create(views, Unique("relay"), false, capabilities);

        // This call runs before any database is offered, so it has to fail with the "no available
        // databases" error asserted below.
        var noneOffered = GetDatabaseList.Request.Get(Url, token, out _, out var noneError);
        // A database is offered by an item of the datastore databaserelay-databases, which no view
        // of the back office adds to: the item is written while the program is stopped.
        await program.Stop();
        Assert.True(program.Table("databaserelaydatabases").Insert(new() { ["name"] = "plc-lines" }, out _, out var error), error);
        await program.Start();

        var listed = GetDatabaseList.Request.Get(Url, token, out var databases, out var listError);
        // Single throws unless the insert produced exactly one offer, and its Id is the database
        // id string used in every later call.
        var database = databases?.Single().Id;
        var ids = new List<int?>();
        foreach (var (name, line) in new[] { ("Press 41", "A"), ("Press 42", "B"), ("Press 43", "A") })
        {
            Assert.True(Upsert.Request.Send(Url, token, database, "relaypresses", new Press { Name = name, Line = line }, out var id, out error), error);
            ids.Add(id);
        }
        var updated = Upsert.Request.Send(Url, token, database, "relaypresses", new Press { Id = ids[0].Value, Name = "Press 41", Line = "C" }, out var updatedId, out _);
        // Pages hold two rows. With ids 10, 11 and 12, starting at 10 gives rows 10 and 11, and
        // starting at 11 + 1 leaves only 12. The first page already shows Press 41 on line C after
        // the update.
        var firstPage = Tables.Get.Request.Get(Url, token, database, "relaypresses", "id", ids[0].Value, 2, out var page1, out _);
        var secondPage = Tables.Get.Request.Get(Url, token, database, "relaypresses", "id", ids[1].Value + 1, 2, out var page2, out _);
        // A page size of 0 with a where clause: only Press 43 is still on line A, because Press 41
        // was moved to C.
        Tables.Get.Request.Get(Url, token, database, "relaypresses", "id", ids[0].Value, 0, "line = 'A'", out var lineA, out _);
        // The same table read is posted as JSON to the version-2 route, starting at the third id,
        // so only Press 43 comes back.
        var version2 = await APIServerKeys.Post(program.Http, "api/v2/databaserelay-table-get/", token,
            PlcServerProgram.Json(new Tables.Get.Request { DatabaseId = database, Table = "relaypresses", IdField = "id", StartingId = ids[2] }));
        var unknown = Tables.Get.Request.Get(Url, token, "999999", "relaypresses", "id", out _, out var unknownError);
        var wrongKey = GetDatabaseList.Request.Get(Url, "no-such-token", out _, out var wrongKeyError);
        var office = await SignedInBackOffice.SignIn(program);
        var store = Unique("relay-links");
        await office.CreateDatastore(store, ("database", "LocalDatabase"));
        // Searching the new datastore's database field for "plc" has to return the offered
        // database under the same id the relay listed.
        var found = await office.Call("af-item-search", new() { ["linkid"] = "-1" }, new() { ["spid"] = store, ["field"] = "database", ["search"] = "plc" });

        Assert.Equal((false, "This server has no available databases"), (noneOffered, noneError));
        Assert.True(listed, listError);
        Assert.Equal("plc-lines", databases.Single().Name);
        Assert.Equal(3, ids.Distinct().Count(i => i > 0));
        Assert.Equal((true, ids[0]), (updated, updatedId));
        Assert.True(firstPage && secondPage);
        Assert.Equal(new[] { ("Press 41", "C"), ("Press 42", "B") }, page1.Select(r => (r["name"], r["line"])));
        Assert.Equal(new[] { ids[2].ToString() }, page2.Select(r => r["id"]));
        Assert.Equal(new[] { "Press 43" }, lineA.Select(r => r["name"]));
        Assert.Equal(new[] { "Press 43" }, version2["Records"].Select(r => (string)r["name"]));
        Assert.Equal((false, "The database [999999] is not offered"), (unknown, unknownError));
        Assert.Equal((false, "Not Authorized. The token supplied is not valid"), (wrongKey, wrongKeyError));
        Assert.Equal((database, "plc-lines"), ((string)found["data"].Single()["Id"], (string)found["data"][0]["Name"]));
    }
}
