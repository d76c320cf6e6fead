using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// Back-office calls (/cms/?action=NAME) of the signed-in admin, and datastores made through them.
/// </summary>
public sealed class SignedInBackOffice(PlcServerProgram program, string sid)
{
    public static async Task<SignedInBackOffice> SignIn(PlcServerProgram program) => new(program, await program.SignIn());

    public Task<HttpResponseMessage> Send(string action, Dictionary<string, string> query = null, Dictionary<string, string> post = null)
    {
        var values = new Dictionary<string, string>(query ?? new()) { ["action"] = action, ["sid"] = sid };
        var url = "cms/?" + string.Join("&", values.Select(i => Uri.EscapeDataString(i.Key) + "=" + Uri.EscapeDataString(i.Value)));
        return post == null ? program.Http.GetAsync(url) : program.Http.PostAsync(url, new FormUrlEncodedContent(post));
    }

    /// <summary>
    /// The JSON answer of the action.
    /// </summary>
    public async Task<JObject> Call(string action, Dictionary<string, string> query = null, Dictionary<string, string> post = null)
    {
        var response = await Send(action, query, post);
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    public Task<JObject> Call(string action, string spid, int id, Dictionary<string, string> query = null, Dictionary<string, string> post = null) =>
        Call(action, new Dictionary<string, string>(query ?? new()) { ["spid"] = spid, ["linkid"] = id.ToString() }, post);

    /// <summary>
    /// Makes the datastore (its item in "spids", whose id is returned) with the fields listed on
    /// its first tab, each set to its type the way the field's editor sets it.
    /// </summary>
    public async Task<int> CreateDatastore(string spid, params (string Name, string Type)[] fields)
    {
        var id = (int)(await Call("edit-get-spid-id", new() { ["spid"] = spid }))["id"];
        var list = await Call("update", "spids", id, post: new() { ["field"] = "editfields", ["value"] = string.Join(",", fields.Select(f => f.Name)) });
        Assert.Equal("OK", (string)list["status"]);

        var fieldIds = await FieldIds(spid, fields.Select(f => f.Name).ToArray());
        foreach (var (name, type) in fields)
        {
            var set = await Call("update", "spids-fields", fieldIds[name], post: new() { ["field"] = "fieldtype", ["value"] = type });
            Assert.True((string)set["status"] == "OK", (string)set["message"]);
        }
        return id;
    }

    /// <summary>
    /// The ids of the field definitions (items of "spids-fields") of the datastore, found from the
    /// newest down: the highest id is found by doubling, then halving.
    /// </summary>
    private async Task<Dictionary<string, int>> FieldIds(string spid, string[] names)
    {
        async Task<string> Get(int id, string field)
        {
            var answer = await Call("field", "spids-fields", id, new() { ["field"] = field });
            return (string)answer["status"] == "OK" ? (string)answer["data"]["value"] : null;
        }

        int low = 1, high = 2;
        while (await Get(high, "name") != null) (low, high) = (high, high * 2);
        while (high - low > 1)
        {
            var middle = (low + high) / 2;
            if (await Get(middle, "name") != null) low = middle; else high = middle;
        }

        var ids = new Dictionary<string, int>();
        for (var id = low; id > 0 && ids.Count < names.Length; id--)
        {
            var name = await Get(id, "name");
            if (names.Contains(name) && await Get(id, "spid") == spid) ids.TryAdd(name, id);
        }
        Assert.Equal(names.Length, ids.Count);
        return ids;
    }

    /// <summary>
    /// The fields of the editor of the item, by name.
    /// </summary>
    public static Dictionary<string, JObject> EditorFields(JObject editGet) =>
        editGet["data"]["tabs"].SelectMany(t => t["fields"]).Cast<JObject>().ToDictionary(f => (string)f["field"]);
}
