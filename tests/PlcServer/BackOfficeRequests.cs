using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// Back-office actions (/cms/?action=NAME&amp;sid=...) of the running program, as a signed-in user.
/// The item of an action is given by spid and linkid.
/// </summary>
public sealed class BackOfficeRequests(PlcServerProgram program, string sid)
{
    public async Task<JObject> Get(string action, params (string Key, string Value)[] query)
    {
        var response = await program.Http.GetAsync(Url(action, query));
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    public async Task<JObject> Post(string action, (string Key, string Value)[] query, Dictionary<string, string> form)
    {
        var response = await program.Http.PostAsync(Url(action, query), new FormUrlEncodedContent(form));
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    private string Url(string action, (string Key, string Value)[] query) =>
        $"cms/?action={action}&sid={Uri.EscapeDataString(sid)}" + string.Concat(query.Select(q => $"&{q.Key}={Uri.EscapeDataString(q.Value)}"));

    public Task<JObject> Edit(string spid, int id, bool refresh = false) =>
        Get("edit-get", ("spid", spid), ("linkid", id.ToString()), ("refresh", refresh ? "1" : "0"));

    public Task<JObject> Update(string spid, int id, string field, string value) =>
        Post("update", new[] { ("spid", spid), ("linkid", id.ToString()) }, new() { ["field"] = field, ["value"] = value });

    public Task<JObject> Delete(string spid, int id) =>
        Get("delete", ("spid", spid), ("linkid", id.ToString()));

    /// <summary>
    /// The fields of the editor's tab of that name, by field name.
    /// </summary>
    public static Dictionary<string, JObject> Fields(JObject edit, string tab) =>
        edit["data"]["tabs"].Single(t => (string)t["name"] == tab)["fields"].Cast<JObject>().ToDictionary(f => (string)f["field"]);

    /// <summary>
    /// Adds a user with the login right and no role but Users, through the users manager (its
    /// view is opened first, as the back office does before its buttons are used); the new id.
    /// </summary>
    public async Task<int> AddUser(string email, string password)
    {
        await Get("user-groups-manager-container", ("appspid", "system-users"), ("appid", "0"));
        var added = await Get("user-groups-manager-add-user", ("email", email), ("password", password),
            ("firstname", "Test"), ("lastname", "User"), ("logintoargylefoxright", "1"));
        Assert.Equal("OK", (string)added["status"]);
        return int.Parse(program.Table("users").Query(new() { ["email"] = email }, 0).Single().Get("id"));
    }

    public static string NewEmail() => $"user-{Guid.NewGuid():N}@plc.example";
}
