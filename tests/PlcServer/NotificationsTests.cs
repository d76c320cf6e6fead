/*
 * Covers the back office's housekeeping notifications. AddNotification writes rows straight into
 * the solrivannotifications table, dated in 2099 so they are newer than anything else present. The
 * main test reads those rows through the notifications-get and housekeeping-count requests, the
 * manager's tab and the item editor. It then removes them one by one with approve, reject, the
 * housekeeping ok type and the delete button, checking the count after each step. ProductionStart
 * runs the program once under the production environment setting, and ProductionStartTests reads
 * which notification types that start left active.
 */
using Newtonsoft.Json.Linq;
using Selmelio.Module.Notifications.Views.NotificationsView.Actions;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The back office's housekeeping notifications: the notifications manager, the housekeeping
/// requests and the notification editor of the running program.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class NotificationsTests(PlcServerProgram program)
{
    /// <summary>
    /// Both the view opened by the test and the name its refreshed tab requests use.
    /// </summary>
    private const string View = "notifications-manager";

    /// <summary>
    /// A notification about an item, written to the database as another process of the site
    /// would (Notifications.Create); the program reads it when its list is next refreshed.
    /// </summary>
    private int AddNotification(string name, DateTime date, string spid = "system-users", int linkid = 1)
    {
        // Insert returns false with an error text on failure, and that text becomes the assertion
        // message. The date is written in sortable "s" form, such as 2099-01-01T00:00:00. typename
        // is left empty, and the manager's Type column then reads
        // Selmelio.Module.Notifications.LegacyNotification, as the test checks.
        Assert.True(program.Table("solrivannotifications").Insert(new()
        {
            ["name"] = name, ["spid"] = spid, ["linkid"] = linkid.ToString(), ["dateadded"] = date.ToString("s"), ["active"] = "1", ["typename"] = ""
        }, out var row, out var error), error);
        // The id of the new row, which the manager's rows and the housekeeping requests use as
        // linkid.
        return row.Id;
    }

    [Fact]
    public async Task The_manager_and_the_housekeeping_requests_list_approve_reject_and_delete_notifications()
    {
        var views = await SignIn(program);
        var office = new BackOfficeRequests(program, views.Sid);
        // Each notification is dated a day after the previous one, so notifications-get lists them
        // as deleted, okayed, rejected, approved, newest first.
        var day = new DateTime(2099, 1, 1);
        var (approved, rejected, okayed, deleted) = (Unique("approve"), Unique("reject"), Unique("ok"), Unique("delete"));
        // All four rows keep the default item, system-users with linkid 1. Only the notification
        // ids tell them apart.
        var ids = new[] { AddNotification(approved, day), AddNotification(rejected, day.AddDays(1)), AddNotification(okayed, day.AddDays(2)), AddNotification(deleted, day.AddDays(3)) };

        var slider = await BackOffice.Get(program.Http, "argylefox-slider", views.Sid);
        var listed = (JArray)(await views.Call("notifications-get"))["data"];
        var count = (int)(await views.Call("housekeeping-count"))["data"];
        var view = await views.Open(View);
        // The manager's tab lists the rows oldest first, the reverse of notifications-get, so
        // rows[0] is approved and rows[3] is deleted.
        var rows = Rows(await views.RefreshedTab(View, "notifications")).Where(r => ids.Contains(r.Id)).ToList();
        // Opens the notification itself through the solrivan-notifications spid. Its Properties
        // tab carries an email field that points at system-users.
        var editor = await office.Edit("solrivan-notifications", ids[1]);
        // The row's action names come from the action classes through ActionName, so this is the
        // same request the row's button sends.
        var approve = await views.Call(rows[0].Action(ActionName(typeof(Approve))), "linkid=" + ids[0]);
        var reject = await views.Call(rows[1].Action(ActionName(typeof(Reject))), "linkid=" + ids[1]);
        // The ok type answers with the remaining count: count minus 3 after the approve, the
        // reject and this one.
        var ok = await views.Call("housekeeping-action", $"linkid={ids[2]}&type=ok");
        // archive is not an action this notification offers, so the request is refused and the row
        // stays until the delete below.
        var unknownType = await views.Call("housekeeping-action", $"linkid={ids[3]}&type=archive");
        // The delete button goes through only with sure=1 and the item's spid and linkid.
        var delete = await views.Call(rows[3].Action("-delete-button"), "sure=1&spid=solrivan-notifications&linkid=" + ids[3]);
        // ids[0] was already removed by the approve, so the same id now comes back as not found.
        var unknownId = await views.Call("housekeeping-action", $"linkid={ids[0]}&type=approve");
        var countAfter = (int)(await views.Call("housekeeping-count"))["data"];

        Assert.Contains("Notifications Manager", slider["data"]["groups"].SelectMany(g => g["sections"]).SelectMany(s => s["buttons"]).Select(b => (string)b["label"]));
        Assert.Equal(new[] { deleted, okayed, rejected, approved }, listed.Take(4).Select(n => (string)n["name"]));
        // The list points at the notification record (solrivan-notifications and its own id), not
        // at the system-users item the row was written with.
        Assert.Equal(("solrivan-notifications", ids[3]), ((string)listed[0]["spid"], (int)listed[0]["linkid"]));
        Assert.True(listed.Count <= 99);
        // housekeeping-count matches the length of the listed notifications, and the list holds at
        // most 99.
        Assert.Equal(listed.Count, count);
        Assert.Equal(new[] { "notifications" }, Tabs(view));
        Assert.Equal(new[] { approved, rejected, okayed, deleted }, rows.Select(r => r.Fields["Notification"]));
        Assert.Equal(("2099-01-01 00:00:00", "Selmelio.Module.Notifications.LegacyNotification"), (rows[0].Fields["Date"], rows[0].Fields["Type"]));
        Assert.Contains("data-edit-button data-spid=\"solrivan-notifications\" data-id=\"" + ids[0] + "\"", rows[0].Html);
        Assert.Equal("system-users", (string)BackOfficeRequests.Fields(editor, "Properties")["email"]["spid"]);
        Assert.Equal(new[] { "OK", "OK" }, new[] { approve, reject }.Select(a => (string)a["status"]));
        Assert.Equal(count - 3, (int)ok["count"]);
        Assert.Equal("No action in this notification was available to process this request.", (string)unknownType["message"]);
        Assert.Equal("OK", (string)delete["status"]);
        Assert.Equal("ERROR: Notification not found.", (string)unknownId["message"]);
        Assert.Equal(count - 4, countAfter);
        Assert.All(ids, id => Assert.Empty(program.Table("solrivannotifications").Query(new() { ["id"] = id.ToString() }, 0)));
    }
}

/// <summary>
/// The program run in production (ArgyleFox:EnvironmentTypeName) on a new database, with a
/// command line that only starts it.
/// </summary>
public sealed class ProductionStart : IAsyncLifetime
{
    /// <summary>
    /// This fixture has its own program instance apart from the shared collection, so the
    /// production setting and the new database affect only the tests of this class.
    /// </summary>
    public PlcServerProgram Program { get; } = new() { Settings = { ["EnvironmentTypeName"] = "PRODUCTION" } };

    /// <summary>
    /// Through IClassFixture and IAsyncLifetime, xUnit runs this start once before the class's
    /// first test.
    /// </summary>
    public async Task InitializeAsync() => await Program.Run(null, "-action", "help");

    public Task DisposeAsync() => Task.CompletedTask;
}

public class ProductionStartTests(ProductionStart start) : IClassFixture<ProductionStart>
{
    [Fact]
    public void In_production_the_start_turns_each_notification_on_or_off_by_what_it_watches()
    {
        // Keys each row by the last dot-separated part of its typename. ToDictionary throws if a
        // type occurs twice, so each type must appear once.
        var notifications = start.Program.Table("solrivannotifications").Query().ToDictionary(n => n.Get("typename").Split('.').Last(), n => n.Get("active"));

        // Every notification is made on; no mail has failed, and no sending provider is configured.
        Assert.Equal("0", notifications["FailedToSendNotification"]);
        Assert.Equal("1", notifications["SMTPNotConfiguredNotification"]);
        Assert.Equal("1", notifications["ArchiveNotification"]);
    }
}
