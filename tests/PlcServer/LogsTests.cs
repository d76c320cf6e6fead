/*
 * Exercises the back office's activity log from end to end. The test signs in and adds two roles
 * through the user groups manager view. Through signed-in requests it then renames both roles,
 * deletes one and creates a folder. It reads the log back with the logs-fetch, logs-fetch-more and
 * logs-view requests. The checks cover the index settings row, newest-first order, the cap of 100
 * entries per fetch, and that fetching from an id and fetching older pages agree with the full
 * list.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// The activity log of the back office (table sitepageslogs) and its requests.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class LogsTests(PlcServerProgram program)
{
    [Fact]
    public async Task Updates_deletes_and_actions_are_logged_and_fetched_newest_first_from_an_id_and_in_older_pages()
    {
        var views = await BackOfficeViews.SignIn(program);
        var office = new SignedInBackOffice(program, views.Sid);
        // Later steps find these rows only by name, through Row lookups and EndsWith(folder), so
        // each name must not clash with rows other tests in the collection leave in the shared
        // database.
        var (role, kept, folder) = (BackOfficeViews.Unique("auditors"), BackOfficeViews.Unique("inspectors"), BackOfficeViews.Unique("logged"));
        await views.Open("user-groups-manager");
        await views.Call("user-groups-manager-add-role", "name=" + role);
        await views.Call("user-groups-manager-add-role", "name=" + kept);
        var roles = await views.Tab("user-groups-manager", "roles");
        var (id, keptId) = (BackOfficeViews.Row(roles, "Role", role).Id, BackOfficeViews.Row(roles, "Role", kept).Id);

        // The role deleted is not the newest, so no later role is given its id again.
        await office.Call("update", "system-roles", keptId, post: new() { ["field"] = "name", ["value"] = kept + "-renamed" });
        await office.Call("update", "system-roles", id, post: new() { ["field"] = "name", ["value"] = role + "-renamed" });
        await office.Call("delete", "system-roles", id);
        await office.Call("folders-create", new() { ["folder"] = "/files/public-files", ["name"] = folder });
        JArray latest = null;
        // Polls every 250 ms for up to 20 seconds until the folder entry appears; if time runs
        // out, latest keeps the last fetch and the asserts below fail instead of the loop.
        for (var until = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < until; await Task.Delay(250))
        {
            latest = (JArray)(await office.Call("logs-fetch"))["data"];
            if (latest.Any(l => ((string)l["action"]).EndsWith(folder))) break;
        }
        // Tests in one xUnit collection run one at a time, so nothing else writes log entries
        // between the four calls above and this read, and the three newest entries are this test's
        // own.
        var ours = latest.Take(3).ToArray();
        // Fetching from an id returns that entry and every newer one, newest first; from the
        // update entry that is exactly the three entries in ours, as the later assert checks.
        var fromUpdate = (JArray)(await office.Call("logs-fetch", new() { ["linkid"] = (string)ours[2]["id"] }))["data"];
        // Fetching more from the same id returns only older entries, at most 33, and they continue
        // latest straight after ours.
        var older = (JArray)(await office.Call("logs-fetch-more", new() { ["linkid"] = (string)ours[2]["id"] }))["data"];
        var view = await office.Call("logs-view", new() { ["linkid"] = (string)ours[0]["id"] });
        // An id far past any row in the table, answered with a message instead of data.
        var missing = await office.Call("logs-view", new() { ["linkid"] = "999999999" });

        Assert.DoesNotContain(program.Output, l => l.Contains("failed to create byaction index") || l.Contains("failed to create bydate index"));
        // The log settings table holds a single row, and its isindexcreated flag reads "1" once
        // the indexes exist.
        Assert.Equal("1", program.Table("logssettings").Query().Single().Get("isindexcreated"));
        Assert.Equal(new[] { "Created Folder: " + folder, "Deleted", "Updated" }, ours.Select(l => (string)l["action"]));
        Assert.Equal($"Ada Lovelace Updated the {role}-renamed's name to {role}-renamed", (string)ours[2]["name"]);
        Assert.Equal("Ada Lovelace", (string)ours[0]["username"]);
        Assert.True(latest.Count <= 100);
        // Compares the ids with their own descending sort, so any entry out of newest-first order
        // fails the test.
        Assert.Equal(latest.Select(l => (int)l["id"]).OrderDescending(), latest.Select(l => (int)l["id"]));
        Assert.Equal(ours.Select(l => (int)l["id"]), fromUpdate.Select(l => (int)l["id"]));
        Assert.InRange(older.Count, 1, 33);
        Assert.Equal($"Ada Lovelace Updated the {kept}-renamed's name to {kept}-renamed", (string)older[0]["name"]);
        Assert.All(older, l => Assert.True((int)l["id"] < (int)ours[2]["id"]));
        // For example, if latest holds 100 entries and older holds 33, then older must equal
        // latest's entries 4 through 36.
        Assert.Equal(latest.Skip(3).Take(older.Count).Select(l => (int)l["id"]), older.Select(l => (int)l["id"]));
        Assert.Equal(((int)ours[0]["id"], "Created Folder: " + folder), ((int)view["data"]["id"], (string)view["data"]["action"]));
        Assert.Equal("Log not found.", (string)missing["message"]);
    }
}
