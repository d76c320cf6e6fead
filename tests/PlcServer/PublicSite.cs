using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The public site of the started program, and its pages made the way the back office makes them.
/// </summary>
public sealed class PublicSite(PlcServerProgram program)
{
    public Task<HttpResponseMessage> Get(string path) => program.Http.GetAsync(path.TrimStart('/'));

    public async Task<string> Html(string path) => await (await Get(path)).Content.ReadAsStringAsync();

    /// <summary>
    /// Whether the path answers 200 within five seconds: a slug is rebuilt on the program's action
    /// queue after the back office answered.
    /// </summary>
    public async Task<bool> Answers(string path)
    {
        for (var i = 0; i < 50; i++, await Task.Delay(100))
            if ((await Get(path)).StatusCode == System.Net.HttpStatusCode.OK) return true;
        return false;
    }

    /// <summary>
    /// The status and location a redirect answers, not followed.
    /// </summary>
    public async Task<(System.Net.HttpStatusCode Status, string Location)> Redirect(string path)
    {
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = program.Http.BaseAddress };
        var answer = await http.GetAsync(path.TrimStart('/'));
        return (answer.StatusCode, answer.Headers.Location?.OriginalString);
    }

    public string Local(string publicPath) => Path.Combine(program.Folder, "wwwroot", publicPath.TrimStart('/'));

    public int PageId(string slug) => program.Table("sitepages").Query(new() { ["slug"] = slug }, 0).Single().Get<int>("id");

    /// <summary>
    /// The id of the page the path answers, from the class of its body.
    /// </summary>
    public async Task<int> PageAt(string path) => int.Parse(Regex.Match(await Html(path), "<body class=\"pid(\\d+)").Groups[1].Value);

    /// <summary>
    /// The sections of the "/404/" page that the page at the path shows.
    /// </summary>
    public async Task<int> Sections(string path) => Regex.Matches(await Html(path), "<section class=\"four-zero-four\">").Count;

    /// <summary>
    /// First run installs the "/404/" page; the tests convert it to a template, whose pages then
    /// hold its section.
    /// </summary>
    public async Task<BackOfficeViews> SignInAfterFirstRun()
    {
        var views = await SignIn(program);
        await views.Call("first-run");
        await views.Open("pages-manager");
        return views;
    }

    /// <summary>
    /// "Rebuild Minified CSS...": a stylesheet written less than 5 s ago is not invalidated, so the
    /// rebuild is asked again until it runs; its answer.
    /// </summary>
    public static async Task<JObject> RebuildStylesheet(BackOfficeViews views)
    {
        var answer = await views.Call("pages3-css-manager-RebuildCSS");
        for (var i = 0; i < 20 && (string)answer["message"] == "Error compiling minified css because CSS has not been invalidated."; i++, await Task.Delay(500))
            answer = await views.Call("pages3-css-manager-RebuildCSS");
        return answer;
    }

    /// <summary>
    /// A template made by "Convert to Template" from the page at the slug; its id.
    /// </summary>
    public async Task<int> CreateTemplate(BackOfficeViews views, string slug)
    {
        var name = Unique("template");
        await views.Call("pages-manager-CreateTemplate", "linkid=" + PageId(slug), new() { ["name"] = name });
        return program.Table("pagestemplates").Query(new() { ["name"] = name }, 0).Single().Get<int>("id");
    }

    /// <summary>
    /// A page made by "Create Page...", holding that many sections of the "/404/" page: it is
    /// made again at its slug from a template of that page for each.
    /// </summary>
    public async Task<string> CreatePage(BackOfficeViews views, string name, int sections)
    {
        var slug = "/" + Unique(name) + "/";
        var template = sections == 0 ? "" : "&templateid=" + await CreateTemplate(views, "/404/");
        for (var i = 0; i < Math.Max(sections, 1); i++)
            Assert.Equal("OK", (string)(await views.Call("pages-manager-CreatePage", "slug=" + slug + template))["status"]);
        return slug;
    }
}
