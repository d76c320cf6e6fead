/*
 * Drives the running server's API server both through its back-office views and as an outside
 * client. Keys are made in the API Server Manager. Capabilities are switched on for each key in
 * the API Key Manager, identified by the MD5 of the capability's type name. Calls are then posted
 * with the key's token in X-Authorization, to both the v1 query-string route and the v2 path
 * route. All tests share one server through the collection fixture, so every name is made unique
 * and assertions look for their own rows. Log rows are written after the answer, so the last test
 * polls for them.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.APIServerKeys;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The API server: keys made and managed in the back office, and calls made with them as an
/// outside client makes them.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class APIServerTests(PlcServerProgram program)
{
    /// <summary>
    /// The full type name is what gets hashed into the capability's id for toggles and row lookups.
    /// </summary>
    private static readonly string UploadFile = typeof(Selmelio.Module.Do.Capabilities.UploadFile).FullName;

    /// <summary>
    /// Whether the capability's Allowed? toggle is on in the Capabilities tab.
    /// </summary>
    private static bool? Allowed(string html, string capability) =>
        Regex.Match(html, $"<tr data-spid=\"capability\" data-id=\"{Selmelio.Core.StringExtensions.ToMD5(capability)}\" >.*?data-checked=\"(\\w+)\"", RegexOptions.Singleline) is { Success: true } m ? m.Groups[1].Value == "true" : null;

    [Fact]
    public async Task API_server_manager_creates_lists_shows_resets_toggles_and_deletes_keys()
    {
        // Two sessions are used: views drives the manager windows, and office drives the generic
        // item editor and the item search.
        var views = await SignIn(program);
        var office = await SignedInBackOffice.SignIn(program);
        var name = Unique("gateway");
        var store = Unique("key-links");
        // A datastore with a key field of type apiserverAPIKeys, so that its item search can find
        // keys by name, as found checks.
        await office.CreateDatastore(store, ("key", "apiserverAPIKeys"));

        var view = await views.Open(Manager);
        var form = await views.Input(Manager, "CreateAPIKey");
        var created = await views.Call(Manager + "-CreateAPIKey", "", new() { ["name"] = name, ["capabilitiesaccessmode"] = "1", ["ipaddressaccessmode"] = "1" });
        var row = await Row(views, name);
        var shown = await views.Call(row.Action("-ViewToken"), "linkid=" + row.Id);
        var confirmation = await views.Input(Manager, "ResetToken", "linkid=" + row.Id);
        // sure=1 answers the confirmation form that ResetToken asks for, so the reset actually
        // runs.
        var reset = await views.Call(row.Action("-ResetToken"), "linkid=" + row.Id + "&sure=1");
        var shownAgain = await views.Call(Manager + "-ViewToken", "linkid=" + row.Id);
        // A column 0 toggle with active=0 turns the key off. The row read afterwards shows it
        // unchecked.
        await views.Call(Manager + "-toggle", $"tab=APIKeys&column=0&linkid={row.Id}&active=0");
        var disabled = await Row(views, name);
        var editor = await office.Call("edit-get", "solrivan-apikeys", row.Id);
        var found = await office.Call("af-item-search", new() { ["linkid"] = "-1" }, new() { ["spid"] = store, ["field"] = "key", ["search"] = name });
        // Deleting needs the key store's spid and sure=1. The tab read afterwards must no longer
        // list the row.
        var deleted = await views.Call(row.Action("-delete-button"), $"spid=solrivan-apikeys&linkid={row.Id}&fromtab=APIKeys&sure=1");
        var left = Rows(await views.Tab(Manager, "APIKeys"));

        Assert.Equal("API Server Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "APIKeys", "Logs" }, Tabs(view));
        // The create form offers name with no default and both access modes preset to 1.
        Assert.Equal(new[] { ("name", (string)null), ("capabilitiesaccessmode", "1"), ("ipaddressaccessmode", "1") }, form["fields"].Select(f => ((string)f["variable"], (string)f["value"])));
        Assert.Equal("OK", (string)created["status"]);
        // Tokens are 64 characters long, and the later comparison shows that a reset gives a
        // different token.
        Assert.Equal(("MESSAGE", "Token Viewer", 64), ((string)shown["status"], (string)shown["messageTitle"], ((string)shown["message"]).Length));
        Assert.Equal("sure", (string)confirmation["fields"].Single()["variable"]);
        Assert.Equal("The token has been reset.", Toast(reset));
        Assert.Equal(64, ((string)shownAgain["message"]).Length);
        Assert.NotEqual((string)shown["message"], (string)shownAgain["message"]);
        // row was read before the toggle and disabled after it, so the pair shows the key going
        // from on to off.
        Assert.Equal((true, false), (row.Checked, disabled.Checked));
        Assert.Equal("manager:app", string.Join(",", BackOfficeRequests.Fields(editor, "Manager").Select(f => f.Key + ":" + f.Value["type"])));
        Assert.Equal(new[] { "name", "capabilitiesaccessmode", "ipaddressaccessmode" }, BackOfficeRequests.Fields(editor, "Properties").Keys);
        // The datastore's search returns the key under its name with the same id as the manager
        // row.
        Assert.Equal(row.Id.ToString(), (string)found["data"].Single(r => (string)r["Name"] == name)["Id"]);
        Assert.Equal("OK", (string)deleted["status"]);
        Assert.DoesNotContain(left, r => r.Id == row.Id);
    }

    [Fact]
    public async Task API_key_manager_lists_every_capability_with_its_toggle_and_adds_ip_addresses()
    {
        var views = await SignIn(program);
        var name = Unique("scanner");
        // An IP whitelist and no capabilities, so every capability starts off.
        var (id, _) = await Create(views, name, true);
        var q = "appid=" + id;

        var view = await views.Open(KeyManager, q);
        var before = await views.Tab(KeyManager, "Capabilities", q);
        // Turning on only the upload capability must leave the database-list capability off.
        await views.Call(KeyManager + "-toggle", $"{q}&tab=Capabilities&column=0&active=1&linkid=" + Selmelio.Core.StringExtensions.ToMD5(UploadFile));
        var after = await views.Tab(KeyManager, "Capabilities", q);
        var form = await views.Input(KeyManager, "CreateIPAddress", q);
        await views.Call(KeyManager + "-CreateIPAddress", q, new() { ["name"] = "10.1.2.3" });
        var addresses = await views.Tab(KeyManager, "IPAddresses", q);
        // An unknown appid opens a window titled Key not found instead of failing.
        var missing = await views.Open(KeyManager, "appid=999999");

        Assert.Equal((name, "API Key Manager"), ((string)view["WindowTitle"], (string)view["WindowSubTitle"]));
        Assert.Equal(new[] { "Capabilities", "Logs", "IPAddresses" }, Tabs(view));
        Assert.Contains(">Capabilities Whitelist<", before);
        Assert.Contains("data-field=\"Name\">Ajax: Allows uploading of files<", before);
        Assert.All(new[] { UploadFile, "Selmelio.Module.DatabaseRelay.Server.Capabilities.GetDatabaseList" }, c => Assert.False(Allowed(before, c)));
        Assert.Equal((true, false), (Allowed(after, UploadFile), Allowed(after, "Selmelio.Module.DatabaseRelay.Server.Capabilities.GetDatabaseList")));
        Assert.Equal("name", (string)form["fields"].Single()["variable"]);
        Assert.Equal("10.1.2.3", Rows(addresses).Single().Fields["IP Address"]);
        Assert.Equal("Key not found", (string)missing["WindowTitle"]);
    }

    [Fact]
    public async Task An_allowed_key_uploads_through_either_version_and_each_refusal_is_answered_and_logged()
    {
        var views = await SignIn(program);
        var (allowed, token) = await Create(views, Unique("uploader"), true, UploadFile);
        await views.Call(KeyManager + "-CreateIPAddress", "appid=" + allowed, new() { ["name"] = "127.0.0.1" });
        // A capability whitelist with nothing allowed and an empty IP blacklist, so only the
        // capability check can refuse this key.
        var (_, withoutCapability) = await Create(views, Unique("reader"), false);
        // The upload capability is allowed but the IP whitelist is empty, so the caller's address
        // is refused.
        var (elsewhere, outsideIp) = await Create(views, Unique("elsewhere"), true, UploadFile);
        var name = Unique("shift");
        Task<JObject> Upload(string url, string key, string file) => Post(program.Http, url, key, BackOfficeFiles.File("file", file, "report"u8.ToArray()));

        // The same capability is called through the v1 action route and the v2 path route.
        var first = await Upload("remote/apiv1/?action=do-upload", token, name + "-one.txt");
        var second = await Upload("api/v2/do-upload/", token, name + "-two.txt");
        var noToken = await Upload("remote/apiv1/?action=do-upload", null, "a.txt");
        // 64 characters, the length of a real token, so only its value is wrong.
        var wrongToken = await Upload("api/v2/do-upload/", new string('x', 64), "a.txt");
        var noCapability = await Upload("remote/apiv1/?action=do-upload", withoutCapability, "a.txt");
        var refusedIp = await Upload("api/v2/do-upload/", outsideIp, "a.txt");

        Assert.Equal(("OK", "OK"), ((string)first["status"], (string)second["status"]));
        // The answered filename is 64 characters long, while the saved file keeps the uploaded
        // name in the apiserver upload folder.
        Assert.Equal((64, 64), (((string)first["data"]["filename"]).Length, ((string)second["data"]["filename"]).Length));
        foreach (var file in new[] { "-one.txt", "-two.txt" })
            Assert.True(File.Exists(Path.Combine(program.Folder, "wwwroot", "files", "temp", "do-uploads", "apiserver", name + file)));
        Assert.Equal("Not Authorized. You must supply a valid token in the X-Authorization header", (string)noToken["message"]);
        Assert.Equal("Not Authorized. The token supplied is not valid", (string)wrongToken["message"]);
        Assert.StartsWith("The capability [Ajax: Allows uploading of files] is not on this API key's whitelist.", (string)noCapability["message"]);
        Assert.StartsWith("The ip address [127.0.0.1] is not on this API key's ip address whitelist.", (string)refusedIp["message"]);

        // The rows are written in the background after each answer.
        List<TableRow> keyLogs = null, refusedLogs = null, allLogs = null;
        // Polls every 500 ms for up to 20 seconds. Each key's window is opened before its Logs tab
        // is read, as Create opens the key manager before toggling.
        for (var until = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < until; await Task.Delay(500))
        {
            await views.Open(KeyManager, "appid=" + allowed);
            keyLogs = Rows(await views.Tab(KeyManager, "Logs", "appid=" + allowed));
            await views.Open(KeyManager, "appid=" + elsewhere);
            refusedLogs = Rows(await views.Tab(KeyManager, "Logs", "appid=" + elsewhere));
            allLogs = Rows(await views.Tab(Manager, "Logs"));
            // The loop stops only when both uploads of the allowed key, the IP refusal and the two
            // token refusals are all logged. Otherwise the assertions below run on the last rows
            // read.
            if (keyLogs.Count == 2 && refusedLogs.Count > 0 && allLogs.Any(r => r.Fields["Message"] == (string)noToken["message"])
                && allLogs.Any(r => r.Fields["Message"] == (string)wrongToken["message"] && r.Fields["Action"] == "do-upload")) break;
        }
        // Distinct collapses both uploads into one tuple: the action, the caller's address and an
        // empty message.
        Assert.Equal(new[] { ("do-upload", "127.0.0.1", "") }, keyLogs.Select(r => (r.Fields["Action"], r.Fields["IP Address"], r.Fields["Message"])).Distinct());
        Assert.Equal(2, keyLogs.Count);
        Assert.Contains(refusedLogs, r => r.Fields["Message"] == "The ip address [127.0.0.1] is not on this API key's ip address whitelist.");
        Assert.Contains(allLogs, r => r.Fields["Message"] == (string)noToken["message"]);
        // The wrong-token refusal is logged with its action even though no key matched it.
        Assert.Contains(allLogs, r => r.Fields["Message"] == (string)wrongToken["message"] && r.Fields["Action"] == "do-upload");
    }
}
