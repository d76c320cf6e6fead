/*
 * Covers the SQLite database on a temporary file for each test instance. It tests insert, read,
 * update, delete and count of records, a table list that picks up a table another database object
 * made, deletion callbacks that fire only on request, explicit ids on insert, and paged fetches
 * from a Select statement. Values go in as strings and are read back typed through Get<T>.
 */
using Selmelio.Database;

namespace Tests.Database;

public class SqLiteDatabaseTests : IDisposable
{
    private readonly FileInfo File = new(Path.Combine(Path.GetTempPath(), "selmelio-" + Guid.NewGuid() + ".db"));

    public void Dispose() => File.Delete();

    [Fact]
    public void Rows_are_created_read_updated_deleted_and_counted()
    {
        var database = new SqLiteDatabase(File);
        var table = database.Tables.GetOrCreate("items");

        // The false flag is the one the id test sets to true to keep a given id, so here ids are
        // generated.
        Assert.True(table.Insert(new() { ["name"] = "first", ["price"] = "2.5" }, false, out var first, out var error), error);
        Assert.True(table.Insert(new() { ["name"] = "second" }, false, out var second, out error), error);
        Assert.Equal("first", first.Get("name"));
        Assert.Equal(2.5, first.Get<double>("price"));

        // Updating with a column the table lacks adds that column. A new database object later
        // finds colour among the table's columns.
        Assert.True(second.Update(new Dictionary<string, string> { ["name"] = "changed", ["colour"] = "red" }, out error), error);
        Assert.True(table.Records.Get(second.Id, out var read));
        Assert.Equal("changed", read.Get("name"));
        Assert.Equal("red", read.Get("colour"));

        // Passing false here is what the subscriber test shows keeps the Deleted callback from
        // firing.
        Assert.True(table.Records.Delete(first.Id, false, out error), error);
        Assert.False(table.Records.Get(first.Id, out _));
        Assert.Equal(1, table.Records.Count());
        Assert.Contains("colour", new SqLiteDatabase(File).Tables.Get("items").Columns.All.Keys);
    }

    /// <summary>
    /// As when a command-line action makes a table while the program runs.
    /// </summary>
    [Fact]
    public void A_table_that_another_program_made_after_the_list_was_read_is_taken()
    {
        var running = new SqLiteDatabase(File);
        // Get returns null for a table that does not exist yet, and this object has now read its
        // table list.
        Assert.Null(running.Tables.Get("items"));
        new SqLiteDatabase(File).Tables.GetOrCreate("items").Insert(new() { ["name"] = "made" }, false, out _, out _);

        // GetOrCreate on the object that is already running finds the table and the row made
        // through the other object, instead of making an empty table.
        Assert.Equal(1, running.Tables.GetOrCreate("items")?.Records.Count());
    }

    [Fact]
    public void A_deletion_reaches_subscribers_only_when_asked()
    {
        var table = new SqLiteDatabase(File).Tables.GetOrCreate("items");
        var deleted = new List<int>();
        table.Subscribe(c => { if (c.Type == DatabaseTableRecordCallbackTypes.Deleted) deleted.Add(c.Id); });
        table.Insert(new() { ["name"] = "a" }, false, out var a, out _);
        table.Insert(new() { ["name"] = "b" }, false, out var b, out _);

        table.Records.Delete(a.Id, false, out _);
        table.Records.Delete(b.Id, true, out _);

        Assert.Equal(new[] { b.Id }, deleted);
    }

    [Fact]
    public void An_id_insert_keeps_the_id_only_when_allowed()
    {
        var table = new SqLiteDatabase(File).Tables.GetOrCreate("items");

        // With true, id 40 is kept. The second insert passes false and gets a generated id, so the
        // repeated 40 does not clash.
        Assert.True(table.Insert(new() { ["id"] = "40", ["name"] = "kept" }, true, out var kept, out var error), error);
        Assert.True(table.Insert(new() { ["id"] = "40", ["name"] = "new" }, false, out var fresh, out error), error);

        Assert.Equal(40, kept.Id);
        Assert.NotEqual(40, fresh.Id);
    }

    [Fact]
    public void Fetch_pages_by_where_order_and_limit()
    {
        var table = new SqLiteDatabase(File).Tables.GetOrCreate("items");
        for (int i = 0; i < 5; i++) table.Insert(new() { ["n"] = i.ToString() }, false, out _, out _);

        var page = table.Records.Fetch(new Selmelio.Database.SqlStatements.Select(table) { Where = "id > 2", OrderBy = "id desc", Limit = 2 }).ToArray();

        // The five rows get ids 1 to 5. The condition id > 2 leaves 3, 4 and 5, and descending
        // order with limit 2 gives 5 and 4.
        Assert.Equal(new[] { 5, 4 }, page.Select(r => r.Id));
    }
}
