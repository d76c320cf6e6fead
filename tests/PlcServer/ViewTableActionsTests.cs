using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The actions every table of a view offers, on the Users tab of the Users Manager and the
/// Roles tab next to it.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class ViewTableActionsTests(PlcServerProgram program)
{
    private const string View = "user-groups-manager";

    private async Task<(BackOfficeViews Views, string Token, int[] Users)> TwoUsers()
    {
        var views = await SignIn(program);
        var token = Unique("zed").Replace("-", "");
        await views.Open(View);
        foreach (var first in new[] { "Anna", "Bert" })
            await views.Call(View + "-add-user", $"firstname={first}&lastname={token}&email={first}.{token}@plc.example&password=abcdefg");
        var rows = Rows(await views.Tab(View, "users"));
        return (views, token, rows.Where(r => r.Fields["User"].EndsWith(token)).Select(r => r.Id).ToArray());
    }

    [Fact]
    public async Task Search_page_and_filter_narrow_the_rows_of_a_table()
    {
        var (views, token, users) = await TwoUsers();

        var search = await views.Call(View + "-table-search", "tab=users", new() { ["search"] = token });
        var page = await views.Call(View + "-table-page", "tab=users&page=0");
        var nextPage = await views.Call(View + "-table-page", "tab=users&page=1");
        var form = await views.Input(View, "tab-filter", "tabname=users");
        var user = (string)form["fields"].Single(f => (string)f["question"] == "User" && !((string)f["variable"]).EndsWith("_matchtype"))["variable"];
        var enabled = (string)form["fields"].Single(f => (string)f["question"] == "Enabled?")["variable"];
        var filter = await views.Call(View + "-tab-filter", "tabname=users", new() { [user] = token, [user + "_matchtype"] = "2" });
        var filtered = Rows(await views.Tab(View, "users", "", new() { ["filters"] = JsonConvert.SerializeObject(filter["data"]) }));
        await views.Call(View + "-toggle", $"tab=users&column=0&linkid={users[1]}&active=0");
        var disabled = Rows(await views.Tab(View, "users", "", new() { ["filters"] = JsonConvert.SerializeObject(new Dictionary<string, string> { [user] = token, [enabled] = "2" }) }));
        var noTab = await views.Call(View + "-table-search", "tab=nope", new() { ["search"] = token });
        var noFilterTab = await views.Call(View + "-input", "appaction=" + View + "-tab-filter&tabname=nope");

        Assert.Equal(2, (int)search["data"]["total"]);
        Assert.Equal(users.Order(), Rows((string)search["data"]["data"]).Select(r => r.Id).Order());
        Assert.Contains(Rows((string)page["data"]), r => r.Id == users[0]);
        Assert.Equal("", (string)nextPage["data"]);
        Assert.Equal("Filters...", (string)form["title"]);
        Assert.Equal(token, (string)filter["data"][user]);
        Assert.Equal(users.Order(), filtered.Select(r => r.Id).Order());
        Assert.Equal(new[] { users[1] }, disabled.Select(r => r.Id));
        Assert.Equal("Tab not found. tabname=nope", (string)noTab["message"]);
        Assert.Equal("Tab not found. tabname==nope...", (string)noFilterTab["message"]);
    }

    [Fact]
    public async Task Toggle_and_sort_refuse_rows_they_cannot_find()
    {
        var views = await SignIn(program);
        await views.Open(View);

        var noId = await views.Call(View + "-toggle", "tab=users&column=0&active=1");
        var noItem = await views.Call(View + "-toggle", "tab=users&column=0&linkid=999999&active=1");
        var noTab = await views.Call(View + "-toggle", "tab=nope&column=0&linkid=1&active=1");
        await views.Open("control-panel-manager", "appid=1");
        var unsorted = await views.Call("control-panel-manager-table-sort", "appid=1&tab=roles-assigned&linkid=1&beforeid=0");
        await views.Open("control-panels-manager");
        var sortNoId = await views.Call("control-panels-manager-table-sort", "tab=groups&beforeid=0");
        var sortNoItem = await views.Call("control-panels-manager-table-sort", "tab=groups&linkid=999999&beforeid=0");

        Assert.Equal("no id was sent in the payload", (string)noId["message"]);
        Assert.Equal("no item found with the id [999999]", (string)noItem["message"]);
        Assert.Equal("Tab not found. tabname=nope", (string)noTab["message"]);
        Assert.False((bool)noItem["data"]);
        Assert.Equal("SortHandler is not set.", (string)unsorted["message"]);
        Assert.Equal("No id received.", (string)sortNoId["message"]);
        Assert.Equal("Item not found. id=999999", (string)sortNoItem["message"]);
    }

    [Fact]
    public async Task Previews_answer_that_the_table_has_none_and_views_need_a_session()
    {
        var views = await SignIn(program);
        await views.Open(View);

        var preview = await views.Call(View + "-table-preview", "tab=users&linkid=1");
        var noTab = await views.Call(View + "-table-preview", "tab=nope&linkid=1");
        var anonymous = JObject.Parse(await program.Http.GetStringAsync("cms/?action=" + View + "-container"));

        Assert.Equal("Previews are not enabled on this table.", (string)preview["message"]);
        Assert.False((bool)preview["data"]);
        Assert.Equal("Tab not found. tabname=nope", (string)noTab["message"]);
        Assert.Equal("not authorized", (string)anonymous["message"]);
        Assert.Null(anonymous["data"]);
    }

    [Fact]
    public async Task Edit_buttons_open_the_editor_and_delete_buttons_delete_after_the_confirmation()
    {
        var views = await SignIn(program);
        var name = Unique("temps");
        await views.Open(View);
        await views.Call(View + "-add-role", "name=" + name);
        await views.Call(View + "-add-role", "name=" + name + "-kept");
        var row = Row(await views.Tab(View, "roles"), "Role", name);

        var editor = await views.Call("edit-get", "spid=system-roles&linkid=" + row.Id);
        var form = await views.Input(View, "delete-button", "spid=system-roles&linkid=" + row.Id);
        var unsure = await views.Call(row.Action("-delete-button"), $"spid=system-roles&linkid={row.Id}&fromtab=roles");
        var kept = Rows(await views.Tab(View, "roles"));
        var noSpid = await views.Call(View + "-delete-button", $"linkid={row.Id}&fromtab=roles&sure=1");
        var deleted = await views.Call(View + "-delete-button", $"spid=system-roles&linkid={row.Id}&fromtab=roles&sure=1");
        var left = Rows(await views.Tab(View, "roles"));
        var again = await views.Call(View + "-delete-button", $"spid=system-roles&linkid={row.Id}&fromtab=roles&sure=1");

        Assert.Contains($"data-edit-button data-spid=\"system-roles\" data-id=\"{row.Id}\"", row.Html);
        Assert.Equal(name, (string)editor["data"]["name"]);
        Assert.Equal("sure", (string)form["fields"][0]["variable"]);
        Assert.Contains(kept, r => r.Id == row.Id);
        Assert.Empty(unsure["responses"]);
        Assert.Equal("No spid received.", (string)noSpid["message"]);
        Assert.Equal(new JObject { ["spid"] = "system-roles", ["id"] = row.Id, ["type"] = "deleted" }.ToString(), deleted["responses"].Single().ToString());
        Assert.DoesNotContain(left, r => r.Id == row.Id);
        Assert.Equal("That item does not exist.", (string)again["message"]);
    }
}
