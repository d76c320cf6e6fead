/*
 * Posts search terms to the site's remote search action and checks the counts, pages, tiles and
 * relevance it answers, along with its messages for empty and over-long terms. It also fetches the
 * search page's HTML and the search settings editor. Keyword pages are checked on a second running
 * program, reached through StartedCaller, where a keyword is created over its API and its pages
 * are published through the searches manager. Pages are made through the Pages Manager, and terms
 * built from a Unique word keep pages made by other tests on the shared program out of the
 * results.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Selmelio.Module.Search;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The site search (/remote/?action=search, as the site's searcher scripts post it), the search
/// page, the search settings and the keyword pages. Pages are made by the Pages Manager's
/// "Create Page...", whose page name is the slug's words.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class SearchTests(PlcServerProgram program, StartedCaller started)
{
    /// <summary>
    /// Takes the client and session as parameters so it can make pages on either program. The view
    /// is opened before its CreatePage action is called, and every page must answer "OK".
    /// </summary>
    private static async Task CreatePages(HttpClient http, string sid, params string[] slugs)
    {
        var views = new BackOfficeViews(http, sid);
        await views.Open("pages-manager");
        foreach (var slug in slugs)
            Assert.Equal("OK", (string)(await views.Call("pages-manager-CreatePage", "slug=" + slug))["status"]);
    }

    /// <summary>
    /// The page number goes into the query string and the term and perpage go into the form. Page 0
    /// is the first page.
    /// </summary>
    private async Task<JObject> Search(string term, int page = 0, int perPage = 0)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["term"] = term, ["perpage"] = perPage.ToString() });
        return JObject.Parse(await (await program.Http.PostAsync($"remote/?action=search&page={page}", form)).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Every word of the term must be a word of a page's name; a search's matches are kept by
    /// term, so each term is searched after its pages exist. The pages are made after a first
    /// search, which read the page list.
    /// </summary>
    [Fact]
    public async Task A_search_answers_the_pages_holding_every_word_with_their_relevance_a_page_at_a_time()
    {
        // Hyphens are removed so the word stays a single word, because a page name is its slug
        // split into words.
        var word = Unique("press").Replace("-", "");
        // Gives the slugs "/word-alpha/", "/word-beta/" and "/word-gamma/", whose page names are
        // "word alpha", "word beta" and "word gamma".
        var slugs = new[] { "alpha", "beta", "gamma" }.Select(s => $"/{word}-{s}/").ToArray();
        // The term includes "omega", which none of the pages will hold, so it must match nothing.
        var none = await Search(word + " omega");
        await CreatePages(program.Http, await program.SignIn(), slugs);

        // Three pages at two per page give a pagecount of 2, with 2 items on page 0 and 1 on page
        // 1.
        var first = await Search(word, 0, 2);
        var second = await Search(word, 1, 2);
        var alpha = await Search(word + " alpha");
        // 129 characters, one past the 128-character limit that the answer states.
        var tooLong = await Search(new string('a', 129));
        var empty = await Search("");

        Assert.Equal((3, 2, 2), ((int)first["data"]["count"], (int)first["data"]["pagecount"], first["data"]["items"].Count()));
        var tiles = first["data"]["items"].Concat(second["data"]["items"]).Select(i => (string)i).ToArray();
        // Together, the two pages' tiles link to all three slugs. Sorting their hrefs restores the
        // alpha, beta, gamma order.
        Assert.Equal(slugs, tiles.Select(t => BackOffice.Match(t, "href=\"([^\"]*)\"")).Order());
        Assert.Contains($"<a class=\"searcher-tile\" href=\"{slugs[1]}\">{word} beta</a>\n", tiles);
        // Each searcher's results are keyed by its type's full name; this picks the pages
        // searcher.
        var pages = (JObject)first["data"]["searchers"].Single(s => (string)s["searcherkey"] == typeof(Selmelio.Module.Pages3.PagesSearcher).FullName);
        Assert.All(pages["items"], i => Assert.Equal((int)Relevance.EveryWord, (int)i["relevance"]["relevance"]));
        // "alpha" narrows the results to the single page whose name holds both words.
        Assert.Equal(1, (int)alpha["data"]["count"]);
        Assert.Contains(slugs[0], (string)alpha["data"]["items"].Single());
        Assert.Equal(0, (int)none["data"]["count"]);
        Assert.Empty(none["data"]["items"]);
        Assert.Equal("Your search query was too long.  Please limit it to a maximum of 128 characters.", (string)tooLong["message"]);
        Assert.Equal("No search query received.", (string)empty["message"]);
    }

    [Fact]
    public async Task The_search_page_answers_and_the_settings_editor_holds_the_search_toggles()
    {
        var admin = new BackOfficeRequests(program, await program.SignIn());

        var page = await program.Http.GetAsync("remote/?action=search-page-html");
        // The settings table holds a single row, and its id is the item id expected on every
        // toggle.
        var settings = program.Table("searchsettings").Query().Single().Get<int>("id");
        var edit = await admin.Edit("search-settings", settings);

        Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
        var html = await page.Content.ReadAsStringAsync();
        Assert.Contains("<meta property=\"og:url\" content=\"/search/\" />", html);
        // The page body's class carries "pid" followed by the id of the /search/ page row.
        Assert.Contains($"<body class=\"pid{program.Table("sitepages").Query(new() { ["slug"] = "/search/" }, 0).Single().Get("id")}", html);
        var toggles = BackOfficeRequests.Fields(edit, "Search");
        // The four toggles of the Search tab, in the editor's order.
        Assert.Equal(new[] { "isconsoleloggingenabled", "isfiltersdisabled", "isclosematchingdisabled", "ispluralizingdisabled" }, toggles.Keys);
        Assert.All(toggles.Values, f => Assert.Equal(("toggle", settings), ((string)f["type"], (int)f["id"])));
        Assert.Equal(new[] { "On,Off", "Off,On", "Off,On", "Off,On" }, toggles.Values.Select(f => (string)f["optionsValue"]));
    }

    /// <summary>
    /// A keyword is made through the module's API by a plugin's code: the tests' own program,
    /// which runs the same framework, makes it on its site.
    /// </summary>
    [Fact]
    public async Task A_keyword_page_answers_at_its_slug_once_the_keyword_pages_are_published()
    {
        // A second program running the same framework, whose site is separate from the shared
        // program's.
        var caller = started.Caller;
        var sid = (await started.SignIn()).Sid;
        await CreatePages(caller.Http, sid, "/hydraulic-press-lines/");
        var keyword = new HttpRequestMessage(HttpMethod.Post, "caller/keywords") { Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["keyword"] = "Hydraulic Press" }) };
        // The keyword API takes the session id as a bearer token.
        keyword.Headers.Authorization = new("Bearer", sid);
        var id = (int)JObject.Parse(await (await caller.Http.SendAsync(keyword)).Content.ReadAsStringAsync())["id"];
        var views = new BackOfficeViews(caller.Http, sid);

        // Before publishing, the keyword's slug answers 404.
        var unpublished = await caller.Http.GetAsync("keywords/hydraulic-press");
        var manager = await views.Open("searches-manager");
        // The publish action asks for confirmation through a single "sure" field, which the next
        // call sets to 1.
        var confirm = await views.Input("searches-manager", "PublishKeywordPages");
        var published = await views.Call("searches-manager-PublishKeywordPages", "sure=1");
        // The slug comes from the keyword: "Hydraulic Press" is served at
        // keywords/hydraulic-press.
        var page = await caller.Http.GetAsync("keywords/hydraulic-press");
        var unknown = await caller.Http.GetAsync("keywords/no-such-keyword");

        Assert.Equal(HttpStatusCode.NotFound, unpublished.StatusCode);
        Assert.Equal("searches-manager-PublishKeywordPages", Button(manager, "Publish Keyword Pages"));
        Assert.Equal("sure", (string)confirm["fields"].Single()["variable"]);
        Assert.Equal("The keyword publishing is complete.", Toast(published));
        Assert.Equal((HttpStatusCode.OK, "text/html"), (page.StatusCode, page.Content.Headers.ContentType.MediaType));
        var html = await page.Content.ReadAsStringAsync();
        Assert.Contains($"<section class=\"keyword\" data-keyword=\"Hydraulic Press\" data-keywordid=\"{id}\">", html);
        // The keyword page lists, as a searcher tile, the page whose name holds the keyword's
        // words.
        Assert.Contains("<div class=\"items\"><a class=\"searcher-tile\" href=\"/hydraulic-press-lines/\">hydraulic press lines</a>", html);
        // A slug with no keyword behind it still answers 404 after publishing.
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }
}
