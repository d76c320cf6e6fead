using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// A signed-in user of the back office's plugin views: every view action is the back-office
/// request /cms/?action=SECTION-NAME, the instance is chosen by appspid, appid and appfield.
/// </summary>
public sealed class BackOfficeViews
{
    private readonly HttpClient Http;
    public string Sid { get; }

    /// <summary>
    /// The user of that session on the program the client calls.
    /// </summary>
    public BackOfficeViews(HttpClient http, string sid)
    {
        Http = http;
        Sid = sid;
    }

    public static async Task<BackOfficeViews> SignIn(PlcServerProgram program) => new(program.Http, await program.SignIn());

    public string Url(string action, string query = "") => $"cms/?action={action}&sid={Sid}" + (query == "" ? "" : "&" + query);

    public async Task<HttpResponseMessage> Send(string action, string query = "", Dictionary<string, string> post = null) =>
        post == null ? await Http.GetAsync(Url(action, query)) : await Http.PostAsync(Url(action, query), new FormUrlEncodedContent(post));

    /// <summary>
    /// The JSON answer of one back-office action.
    /// </summary>
    public async Task<JObject> Call(string action, string query = "", Dictionary<string, string> post = null) =>
        JObject.Parse(await (await Send(action, query, post)).Content.ReadAsStringAsync());

    /// <summary>
    /// Opens the view as the back office does (its container): title, buttons and tabs.
    /// </summary>
    public async Task<JObject> Open(string section, string query = "") => (JObject)(await Call(section + "-container", query))["data"];

    /// <summary>
    /// The HTML of one tab of the view.
    /// </summary>
    public async Task<string> Tab(string section, string name, string query = "", Dictionary<string, string> post = null)
    {
        post = new Dictionary<string, string>(post ?? new()) { ["name"] = name };
        var answer = await Call(section + "-tab", query, post);
        Assert.True((string)answer["status"] == "OK", (string)answer["message"]);
        return (string)answer["data"];
    }

    /// <summary>
    /// The HTML of one tab after its refresh: a view's instance, with the rows of its tables, is
    /// kept for every session until an action or the user refreshes it.
    /// </summary>
    public async Task<string> RefreshedTab(string section, string name, string query = "")
    {
        await Call(section + "-tab-refresh", (query == "" ? "" : query + "&") + "name=" + name);
        return await Tab(section, name, query);
    }

    /// <summary>
    /// The form an action asks for before it runs.
    /// </summary>
    public async Task<JObject> Input(string section, string action, string query = "") =>
        (JObject)(await Call(section + "-input", $"appaction={section}-{action}" + (query == "" ? "" : "&" + query)))["data"];

    /// <summary>
    /// The download an action answers: a redirect to the action again, which then sends the file.
    /// </summary>
    public async Task<HttpResponseMessage> FollowRedirect(JObject answer)
    {
        var url = (string)answer["responses"].Single(r => (string)r["type"] == "redirect")["Url"];
        Assert.StartsWith("/cms/?", url);
        Assert.Contains("_redirected=1", url);
        return await Http.GetAsync(url.TrimStart('/'));
    }

    public static string[] Tabs(JObject container) => container["Tabs"].Select(t => (string)t["Name"]).ToArray();

    public static string Button(JObject container, string label) => (string)container["Buttons"].Single(b => (string)b["Label"] == label)["Action"];

    public static string Toast(JObject answer) => string.Join("\n", answer["_responses"].Select(r => (string)r["Html"]));

    public record TableRow(string Spid, int Id, Dictionary<string, string> Fields, string Html)
    {
        public bool? Checked => Html.Contains("data-checked=\"true\"") ? true : Html.Contains("data-checked=\"false\"") ? false : null;

        /// <summary>
        /// The action of the row's button in the column of that action name.
        /// </summary>
        public string Action(string name) => Regex.Match(Html, $"data-action=\"([^\"]*{Regex.Escape(name)})\"").Groups[1].Value;
    }

    /// <summary>
    /// The rows of the tables in the HTML, with the text of their value cells by column label.
    /// </summary>
    public static List<TableRow> Rows(string html) =>
        Regex.Matches(html, "<tr data-spid=\"([^\"]*)\" data-id=\"(\\d+)\"[^>]*>(.*?)</tr>", RegexOptions.Singleline)
            .Select(m => new TableRow(m.Groups[1].Value, int.Parse(m.Groups[2].Value),
                Regex.Matches(m.Groups[3].Value, "data-field=\"([^\"]*)\">([^<]*)<").GroupBy(c => c.Groups[1].Value).ToDictionary(g => g.Key, g => g.First().Groups[2].Value),
                m.Groups[3].Value))
            .ToList();

    public static TableRow Row(string html, string field, string value) => Rows(html).Single(r => r.Fields.GetValueOrDefault(field) == value);

    /// <summary>
    /// The name of an action named after its type (a download, for one).
    /// </summary>
    public static string ActionName(Type action) => Selmelio.Core.StringExtensions.ToMD5(action.FullName);

    public static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N")[..8];
}
