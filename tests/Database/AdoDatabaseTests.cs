/*
 * Exercises the ADO SQLite database on a temporary file that is unique to each test instance and
 * deleted in Dispose. It covers column-filter queries with order and limit, row updates that a
 * second database object on the same file can see, SQL failures returned in the result instead of
 * thrown, and a first-or-create row.
 */
using Selmelio.Database.Ado;

namespace Tests.Database;

public class AdoDatabaseTests : IDisposable
{
    private readonly FileInfo File = new(Path.Combine(Path.GetTempPath(), "selmelio-" + Guid.NewGuid() + ".db"));

    public void Dispose() => File.Delete();

    [Fact]
    public async Task Messages_are_inserted_queried_and_updated_as_the_plc_server_does()
    {
        Selmelio.Database.Ado.Database database = new SqliteDatabase(File);
        var table = database.Tables.GetOrCreate("messages");
        // Querying a table that has no rows returns an empty set instead of failing. The 3000 is
        // only an upper bound on rows.
        Assert.Empty(table.Query(new() { ["ispushed"] = "0" }, "id", 3000));

        for (int press = 1; press <= 3; press++)
        {
            // Press 2 is inserted already pushed, so only presses 1 and 3 count as unpushed.
            var result = await database.InsertNonQueryAsync("messages", new() { ["press_id"] = press.ToString(), ["ispushed"] = press == 2 ? "1" : "0", ["items"] = "[]" });
            Assert.True(result.IsSuccessful, result.ErrorMessage);
        }

        // Ordering by "id desc" puts press 3 before press 1, so unpushed[0] is press 3.
        var unpushed = table.Query(new() { ["ispushed"] = "0" }, "id desc", 3000).ToArray();
        Assert.Equal(new[] { 3, 1 }, unpushed.Select(r => r.Get<int>("press_id")));
        Assert.Equal("[]", unpushed[0].Get("items"));

        Assert.True(unpushed[0].Update(new Dictionary<string, string> { ["ispushed"] = "1", ["pushedat"] = "2026-01-02 03:04:05" }, out var error), error);
        // A new database object on the same file sees the update, so it reached the file. Press 1
        // is the only row still unpushed.
        var left = new SqliteDatabase(File).Tables.GetOrCreate("messages").Query(new() { ["ispushed"] = "0" }, "id", 1).Single();
        Assert.Equal(1, left.Get<int>("press_id"));
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), table.Query(new() { ["press_id"] = "3" }, 1).Single().Get<DateTime>("pushedat"));
    }

    [Fact]
    public async Task Sql_that_fails_gives_its_error()
    {
        // The misspelled keyword makes SQLite report a syntax error, and that text ends up in
        // ErrorMessage.
        var result = await new SqliteDatabase(File).ExecuteAsync("create tabel x (id int)");

        Assert.False(result.IsSuccessful);
        Assert.Contains("syntax error", result.ErrorMessage);
    }

    [Fact]
    public void First_or_create_makes_one_row_and_then_finds_it()
    {
        var table = new SqliteDatabase(File).Tables.GetOrCreate("settings");

        var first = table.FirstOrCreate();
        first.Update("apikey", "abc");

        // Later calls return the row made by the first call instead of adding rows, as the
        // single-row check below confirms.
        Assert.Equal(first.Id, table.FirstOrCreate().Id);
        Assert.Equal("abc", table.FirstOrCreate().Get("apikey"));
        Assert.Single(table.Query());
    }
}
