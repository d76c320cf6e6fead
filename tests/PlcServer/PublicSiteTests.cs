/*
 * Each test signs in to the back office through BackOfficeViews, uses its actions to make pages,
 * redirects, CSS entries or site files, and then checks what the public site answers through
 * PublicSite, along with the files the program writes under its wwwroot folder. Slugs, names and
 * paths come from Unique because all tests share one running program and one database, so anything
 * left behind by another test must not collide. Most tests start with SignInAfterFirstRun so the
 * "/404/" page already exists as the source for templates. The engine-mode test switches back to
 * staging in finally, since every later test sees the same program.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The public site: pages, redirects and the 404 page served by the program, the files it writes
/// for them (the live site's pages, the site stylesheet, the script bundle) and the resource
/// actions. The pages are made the way the back office makes them.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class PublicSiteTests(PlcServerProgram program)
{
    /// <summary>
    /// The helper keeps no state beyond the fixture, so one helper per test-class instance is
    /// enough.
    /// </summary>
    private readonly PublicSite site = new(program);

    [Fact]
    public async Task A_page_answers_at_its_slug_in_the_site_template_with_its_sections_and_head_tags()
    {
        var views = await site.SignInAfterFirstRun();
        // One section means the page is made from a template of "/404/" and shows its
        // four-zero-four section; a page with zero sections is made once, without a template.
        var slug = await site.CreatePage(views, "about", 1);
        var empty = await site.CreatePage(views, "empty", 0);

        var page = await site.Get(slug);
        var html = await page.Content.ReadAsStringAsync();
        var home = await site.Get("/");

        Assert.Equal((HttpStatusCode.OK, "text/html"), (page.StatusCode, page.Content.Headers.ContentType.MediaType));
        Assert.StartsWith("<!DOCTYPE html>", html);
        // The title is the slug without its slashes and with hyphens turned into spaces, so a slug
        // such as "/about-x/" would give the title "about x".
        Assert.Contains($"<title>{slug.Trim('/').Replace('-', ' ')}</title>", html);
        Assert.Contains("<meta name=\"robots\" content=\"index, follow\" />", html);
        Assert.Contains("href=\"/files/css/style-overrides.css", html);
        // The body class carries the page id and, after "isin-", the container name of the section
        // the page holds.
        Assert.Contains($"<body class=\"pid{site.PageId(slug)} isin-FourZeroFourPageSection\">", html);
        Assert.Contains("<div class=\"root\"><section class=\"four-zero-four\">", html);
        Assert.Contains("<div class=\"root\"></div>", await (await site.Get(empty)).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, home.StatusCode);
        Assert.Contains("<title>Home</title>", await home.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_redirect_and_a_page_301_answer_their_status_with_the_location()
    {
        var views = await site.SignInAfterFirstRun();
        var slug = await site.CreatePage(views, "target", 0);
        var old = "/" + Unique("old") + "/";
        // The 301 is named without a trailing slash, and it still has to match the request for
        // that path.
        var oldSlug = "/" + Unique("old-slug");
        // A redirect saved without the trailing slash answers too.
        var bare = "/" + Unique("bare");
        // The third argument holds the form fields; 302 is the status the redirect should answer
        // with.
        await views.Call("pages-manager-CreateRedirect", "", new() { ["from"] = old, ["to"] = slug, ["statuscode"] = "302" });
        await views.Call("pages-manager-CreateRedirect", "", new() { ["from"] = bare, ["to"] = slug, ["statuscode"] = "302" });
        // The 301 is an action of a single page, so that page's view is opened before the action
        // is called on it.
        var page = "appspid=pages3&appid=" + site.PageId(slug);
        await views.Open("page-manager", page);
        await views.Call("page-manager-create-301", page + "&name=" + oldSlug);

        // Redirect uses a client that does not follow redirects, so the status and the Location
        // header can be read directly.
        var redirect = await site.Redirect(old);
        var moved = await site.Redirect(oldSlug);
        var bareRedirect = await site.Redirect(bare);

        Assert.Equal((HttpStatusCode.Found, slug), redirect);
        Assert.Equal((HttpStatusCode.Found, slug), bareRedirect);
        // Redirects answer 302 Found, while a page's own 301 answers MovedPermanently, and all
        // three point at the target slug.
        Assert.Equal((HttpStatusCode.MovedPermanently, slug), moved);
    }

    [Fact]
    public async Task An_unknown_path_answers_the_404_page_and_is_counted()
    {
        await site.SignInAfterFirstRun();
        // A unique path makes the 404 count start from nothing, even though the database is
        // shared.
        var path = "/" + Unique("missing") + "/";

        var first = await site.Get(path);
        var second = await site.Get(path);

        Assert.Equal((HttpStatusCode.NotFound, HttpStatusCode.NotFound), (first.StatusCode, second.StatusCode));
        Assert.Contains("<h1>Page Not Found</h1>", await second.Content.ReadAsStringAsync());
        // Two requests give a count of "2", stored under the path exactly as it was requested,
        // trailing slash included.
        Assert.Equal("2", program.Table("pages404s").Query(new() { ["name"] = path }, 0).Single().Get("count"));
    }

    [Fact]
    public async Task The_draft_preview_renders_the_sections_the_live_page_does_not_show()
    {
        var views = await site.SignInAfterFirstRun();
        var slug = await site.CreatePage(views, "draft", 1);
        var page = "appspid=pages3&appid=" + site.PageId(slug);
        await views.Open("page-manager", page);
        // The page was made with one section, so its containers tab lists exactly one row.
        var section = Rows(await views.Tab("page-manager", "containers", page)).Single().Id;
        // Marking the section inactive removes it from the live page, while the draft preview
        // still renders it.
        await views.Call("update", "spid=pages-section&linkid=" + section, new() { ["field"] = "active", ["value"] = "0" });

        var live = await (await site.Get(slug)).Content.ReadAsStringAsync();
        // Send returns the raw HTML response, whereas Call parses the JSON answer, which is what
        // the unknown URL below returns.
        var preview = await views.Send("pages-datastore-item-draft-preview", "url=" + slug);
        var missing = await views.Call("pages-datastore-item-draft-preview", "url=/no-such-page/");

        Assert.Contains("<div class=\"root\"></div>", live);
        Assert.Equal("text/html", preview.Content.Headers.ContentType.MediaType);
        Assert.Contains("<div class=\"root\"><section class=\"four-zero-four\">", await preview.Content.ReadAsStringAsync());
        Assert.Equal("Page not found.", (string)missing["message"]);
    }

    /// <summary>
    /// The site runs in production mode for the test ("Set Engine Mode"), and in staging mode after.
    /// </summary>
    [Fact]
    public async Task The_live_site_keeps_a_page_as_files_that_clearing_the_page_cache_removes()
    {
        var views = await site.SignInAfterFirstRun();
        var slug = await site.CreatePage(views, "live", 0);
        await views.Open("webconfig-manager");
        // Mode "3" is the production mode this test needs; the finally block puts "2" back.
        await views.Call("webconfig-manager-ChangeMode", "", new() { ["mode"] = "3" });
        try
        {
            // The first request renders the page and writes its files, so only the second request,
            // served from those files, carries an ETag.
            var rendered = await site.Get(slug);
            var again = await site.Get(slug);
            var data = File.ReadAllText(site.Local(slug + "data.js"));
            var text = JObject.Parse(File.ReadAllText(site.Local(slug + "data.txt")));
            var index = File.ReadAllText(site.Local(slug + "index.html"));
            await views.Call("pages-manager-clear-cache");
            // The files are removed asynchronously after the clear, so this polls for up to 10
            // seconds (100 tries of 100 ms) until the page folder is empty.
            for (var i = 0; i < 100 && Directory.GetFiles(site.Local(slug)).Length > 0; i++) await Task.Delay(100);

            Assert.Equal(await rendered.Content.ReadAsStringAsync(), index);
            Assert.Null(rendered.Headers.ETag);
            Assert.NotNull(again.Headers.ETag);
            Assert.Equal(index, await again.Content.ReadAsStringAsync());
            // data.js wraps the page data in a strict-mode function that assigns window.page.
            Assert.StartsWith("(function() {'use strict';window.page={", data);
            Assert.Equal((slug, "<div class=\"root\"></div>"), ((string)text["slug"], (string)text["data"]));
            Assert.Empty(Directory.GetFiles(site.Local(slug)));
        }
        finally
        {
            await views.Call("webconfig-manager-ChangeMode", "", new() { ["mode"] = "2" });
        }
    }

    /// <summary>
    /// The backup of the day is the last good file kept.
    /// </summary>
    [Fact]
    public async Task The_site_stylesheet_holds_the_css_entries_and_an_entry_that_does_not_compile_leaves_the_last_good_file()
    {
        var views = await SignIn(program);
        await views.Open("pages3-css-manager");
        var name = Unique("entry");
        // Rebuild asks again while the stylesheet is less than 5 seconds old and so not yet
        // invalidated; it returns the final message.
        async Task<string> Rebuild() => (string)(await PublicSite.RebuildStylesheet(views))["message"];
        var stylesheet = site.Local("/files/css/style-overrides.css");

        // The common rule uses $primary-colour, which compiles to #565656, and the small rule ends
        // up inside the max-width:639px media query.
        await views.Call("pages3-css-manager-create-css", "", new() { ["name"] = name, ["common"] = ".headline{color:$primary-colour;}", ["small"] = ".headline{font-size:12px;}" });
        await Rebuild();
        var written = File.ReadAllText(stylesheet);
        // $no-such-colour is undefined, so this entry makes the sass compile fail.
        await views.Call("pages3-css-manager-create-css", "", new() { ["name"] = name + "-broken", ["large"] = ".broken{color:$no-such-colour;}" });
        var broken = program.Table("customcss").Query(new() { ["name"] = name + "-broken" }, 0).Single().Get<int>("id");
        var failed = await Rebuild();
        var kept = File.ReadAllText(stylesheet);
        var errors = File.ReadAllText(site.Local("/files/css/style-overrides-errors.scss"));
        // The day's backup is named by today's local date and has to match the stylesheet that was
        // kept, which is the last good output.
        var backup = File.ReadAllText(site.Local($"/files/backups/style-overrides/{DateTime.Now:yyyy-MM-dd}.css"));
        // Once the broken entry is deleted, the next rebuild succeeds again, and the final check
        // still finds no .broken rule.
        await views.Call("delete", $"spid=custom-css&linkid={broken}");
        await Rebuild();

        Assert.Contains(".headline{color:#565656}", written);
        Assert.Contains("@media only screen and (max-width:639px){.headline{font-size:12px}}", written);
        // The stylesheet holds more than the entries, such as the body font size and the colour
        // variable.
        Assert.Contains("body{font-size:14px}", written);
        Assert.Contains("--primary-colour:#565656", written);
        Assert.Equal(backup, kept);
        Assert.DoesNotContain(".broken", kept);
        Assert.Equal("Error compiling minified css because the sass did not compile; the error is in /files/css/style-overrides-errors.scss", failed);
        Assert.StartsWith("/* Error writing sass because Undefined variable: \"$no-such-colour\".*/", errors);
        Assert.DoesNotContain(".broken", File.ReadAllText(stylesheet));
    }

    /// <summary>
    /// A site file stands in for the module script of the same path.
    /// </summary>
    [Fact]
    public async Task The_script_bundle_minifies_the_module_scripts_with_a_map_that_reads_them_through_resource_js()
    {
        var views = await site.SignInAfterFirstRun();
        // A site file at this module path stands in for the module script in the bundle.
        const string script = "/functions/modules/pages3/js/utils.js";
        Directory.CreateDirectory(Path.GetDirectoryName(site.Local(script)));
        File.WriteAllText(site.Local(script), "function addOne(number) {\n    var result = number + 1;\n    return result;\n}\n");
        // The old bundle is deleted so that the file read below is the one built by this test's
        // request.
        if (File.Exists(site.Local("/js/merged.min.js"))) File.Delete(site.Local("/js/merged.min.js"));
        // Clearing the cache makes the next page request build the bundle again.
        await views.Call("pages-manager-clear-cache");

        await site.Get("/");
        var bundle = File.ReadAllText(site.Local("/js/merged.min.js"));
        var map = JObject.Parse(File.ReadAllText(site.Local("/js/merged.min.js.map")));
        // The map lists each source as a resource-js URL; this picks the one for the test script.
        var source = map["sources"].Select(s => (string)s).Single(s => s.EndsWith(script));
        var original = await site.Get(source);

        // The minifier renamed the parameter and folded away the local variable.
        Assert.Contains("function addOne(n){return n+1}", bundle);
        Assert.Contains("window._installedJavascriptResources=[", bundle);
        Assert.Contains("\"/remote/?action=resource-js&url=/functions/modules/do/sections/js/jquery.do3.js\"", bundle);
        Assert.Equal("/remote/?action=resource-js&url=" + script, source);
        Assert.Equal("application/javascript", original.Content.Headers.ContentType.MediaType);
        // resource-js answers the site file's text unchanged.
        Assert.Equal(File.ReadAllText(site.Local(script)), await original.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task First_run_installs_the_404_page_with_its_container_and_compiles_the_bundle()
    {
        var views = await SignIn(program);
        // The bundle is deleted so that finding it afterwards shows that first-run compiled it.
        if (File.Exists(site.Local("/js/merged.min.js"))) File.Delete(site.Local("/js/merged.min.js"));

        await views.Call("first-run");
        var page = await site.Get("/404/");

        Assert.True(File.Exists(site.Local("/js/merged.min.js")));
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("<body class=\"pid" + site.PageId("/404/") + " isin-FourZeroFourPageSection\">", await page.Content.ReadAsStringAsync());
        // first-run registers FourZeroFourPageSection in the container library under the pages3
        // module.
        Assert.Contains(program.Table("containerlibrary").Query(new() { ["name"] = "FourZeroFourPageSection" }, 0), s => s.Get("module") == "pages3");
    }

    [Fact]
    public async Task The_resource_actions_answer_a_shipped_resource_or_a_site_file_with_its_type_and_404_for_a_missing_one()
    {
        // A 2×2 PNG is written as a public site file so resource-image can serve it back.
        var png = BackOfficeFiles.Png(2, 2);
        Directory.CreateDirectory(site.Local("/files/public-files"));
        File.WriteAllBytes(site.Local("/files/public-files/resource.png"), png);
        // This file exists, but its .jsonx extension is not a type a resource may be, so it must
        // answer 404.
        File.WriteAllText(site.Local("/files/public-files/settings.jsonx"), "{}");

        var shipped = await site.Get("/remote/?action=tinymce-resource&url=/templates/window.index.html");
        // Only the body is checked here: it must contain the 404 heading, while its status and
        // type are not checked.
        var container = await site.Get("/remote/?action=resource-css&url=/functions/modules/pages3/sections/four-zero-four/container.html");
        var image = await site.Get("/remote/?action=resource-image&url=/files/public-files/resource.png");
        var missing = new[]
        {
            await site.Get("/remote/?action=tinymce-resource&url=/no-such.css"),
            await site.Get("/remote/?action=resource-js&url=/functions/modules/pages3/no-such.js"),
            // A settings file exists, but is not of a type a resource may be.
            await site.Get("/remote/?action=resource-js&url=/files/public-files/settings.jsonx"),
        };

        Assert.Equal(("text/html", HttpStatusCode.OK), (shipped.Content.Headers.ContentType.MediaType, shipped.StatusCode));
        Assert.StartsWith("<!DOCTYPE html>", await shipped.Content.ReadAsStringAsync());
        Assert.Contains("<h1>Page Not Found</h1>", await container.Content.ReadAsStringAsync());
        Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
        Assert.Equal(png, await image.Content.ReadAsByteArrayAsync());
        // The missing file, the missing script and the disallowed .jsonx file all answer NotFound.
        Assert.All(missing, m => Assert.Equal(HttpStatusCode.NotFound, m.StatusCode));
    }
}
