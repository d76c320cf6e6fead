/*
 * Drives the per-item managers of the back office: a page's Page Manager, a template's Template
 * Manager, and the editors of the module's items. Each test signs in with SignInAfterFirstRun and
 * makes its own page with CreatePage, passing a name and a number of sections. It turns the page
 * id into the appspid/appid query that Of builds and opens the manager with it. It then calls the
 * manager's actions and reads its tabs back as rows. Results are checked both in the back office
 * and on the public site, where PublicSite counts the sections shown and resolves slugs to page
 * ids.
 */
using System.Net;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The Page Manager of one page (in the page's editor), the Template Manager of one template and
/// the editors of the module's items.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class PageManagerTests(PlcServerProgram program)
{
    /// <summary>
    /// PublicSite wraps the shared program for requests to the public site and for looking up pages
    /// by slug.
    /// </summary>
    private readonly PublicSite site = new(program);

    /// <summary>
    /// For example, Of(42) gives "appspid=pages3&amp;appid=42", the query every Page Manager
    /// request of that page carries.
    /// </summary>
    private static string Of(int page) => "appspid=pages3&appid=" + page;

    /// <summary>
    /// A page of three sections: the first is switched off, the third moved to the top and the
    /// second deleted.
    /// </summary>
    [Fact]
    public async Task The_Page_Layout_tab_switches_off_sorts_and_deletes_the_sections_the_page_shows()
    {
        var views = await site.SignInAfterFirstRun();
        var slug = await site.CreatePage(views, "layout", 3);
        var page = Of(site.PageId(slug));
        await views.Open("page-manager", page);
        var sections = Rows(await views.Tab("page-manager", "containers", page)).Select(r => r.Id).ToArray();
        // Sections counts the sections the public page shows, 3 here before any change.
        var shown = await site.Sections(slug);

        // column=1 is the active column of the containers tab, and active=0 switches the first
        // section off; the public page then shows 2.
        await views.Call("page-manager-toggle", $"{page}&tab=containers&column=1&linkid={sections[0]}&active=0");
        var shownAfterToggle = await site.Sections(slug);
        // beforeid=0 moves the third section to the top of the order.
        await views.Call("page-manager-table-sort", $"{page}&tab=containers&linkid={sections[2]}&beforeid=0");
        // Deleting needs sure=1 and the tab to return to. The second section goes, leaving the
        // third on top and the first, switched off, below it.
        await views.Call("page-manager-delete-button", $"{page}&spid=pages-section&linkid={sections[1]}&fromtab=containers&sure=1");
        var rows = Rows(await views.Tab("page-manager", "containers", page));

        Assert.Equal(3, sections.Length);
        Assert.Equal((3, 2), (shown, shownAfterToggle));
        // The Checked of each row reflects the toggle, so only the moved section still shows, and
        // the public page counts 1.
        Assert.Equal(new[] { (sections[2], (bool?)true), (sections[0], false) }, rows.Select(r => (r.Id, r.Checked)));
        Assert.Equal(1, await site.Sections(slug));
    }

    /// <summary>
    /// A child's slug is made from its title under its parent's slug; Generate Slug rebuilds the
    /// page's slug and its children's from their clean urls.
    /// </summary>
    [Fact]
    public async Task Child_pages_are_made_moved_with_their_parent_and_made_into_templates()
    {
        var views = await site.SignInAfterFirstRun();
        var parent = await site.CreatePage(views, "parent", 0);
        var parentId = site.PageId(parent);
        var page = Of(parentId);
        await views.Open("page-manager", page);
        var (fromRow, converted, moved) = (Unique("from-row"), Unique("converted"), Unique("moved"));

        // "Summer Sale", sent encoded, becomes the child's slug summer-sale/ under the parent's
        // slug, which the GET below answers with 200.
        await views.Call("page-manager-CreatePage", page + "&name=Summer%20Sale");
        var child = Rows(await views.Tab("page-manager", "pages", page)).Single();
        var made = await site.Get(parent + "summer-sale/");
        // The new clean url is posted, so the child's address becomes winter-sale/ under the same
        // parent.
        await views.Call(child.Action("EditChildPageSlug"), $"{page}&spid=pages3&linkid={child.Id}", new() { ["cleanurl"] = "winter-sale" });
        var edited = await site.Answers(parent + "winter-sale/");
        // Setting the parent's clean url alone only stores it. GenerateSlug then rebuilds the
        // parent to /moved/ and the child to /moved/winter-sale/, as the asserts check.
        await views.Call("update", $"spid=pages3&linkid={parentId}", new() { ["field"] = "cleanurl", ["value"] = moved });
        var generated = await views.Call("page-manager-GenerateSlug", page);
        // Makes one template from the child's row in the parent's manager, and one more from the
        // child's own manager opened below.
        await views.Call(child.Action("CreateTemplateFromChild"), $"{page}&linkid={child.Id}&name={fromRow}");
        await views.Open("page-manager", Of(child.Id));
        await views.Call("page-manager-CreateTemplate", Of(child.Id) + "&name=" + converted);
        // Both templates are checked by name in the Pages Manager's templates tab.
        var templates = Rows(await views.RefreshedTab("pages-manager", "templates"));

        Assert.Equal((HttpStatusCode.OK, "summer-sale/"), (made.StatusCode, child.Fields["Slug"]));
        Assert.True(edited);
        Assert.Equal("This page's slug and it's children have been regenerated.", Toast(generated));
        Assert.Equal(parentId, await site.PageAt($"/{moved}/"));
        Assert.Equal(child.Id, await site.PageAt($"/{moved}/winter-sale/"));
        Assert.Contains(templates, r => r.Fields["Template"] == fromRow);
        Assert.Contains(templates, r => r.Fields["Template"] == converted);
    }

    [Fact]
    public async Task Search_terms_are_added_to_the_page_and_switched_off()
    {
        var views = await site.SignInAfterFirstRun();
        var page = Of(site.PageId(await site.CreatePage(views, "terms", 0)));
        await views.Open("page-manager", page);

        // Each term is posted as name and added in order, so teapots lists before kettles.
        await views.Call("page-manager-CreateSearchTerm", page, new() { ["name"] = "teapots" });
        await views.Call("page-manager-CreateSearchTerm", page, new() { ["name"] = "kettles" });
        var added = await views.Tab("page-manager", "SearchTerms", page);
        // Switches off only teapots, found by its Search Term field. kettles stays on.
        await views.Call("page-manager-toggle", $"{page}&tab=SearchTerms&column=1&linkid={Row(added, "Search Term", "teapots").Id}&active=0");
        var terms = Rows(await views.Tab("page-manager", "SearchTerms", page));

        Assert.Equal(new[] { ("teapots", (bool?)false), ("kettles", true) }, terms.Select(r => (r.Fields["Search Term"], r.Checked)));
    }

    /// <summary>
    /// The redirect itself is in PublicSiteTests; here the slugs it refuses.
    /// </summary>
    [Fact]
    public async Task Create_301_refuses_a_slug_without_its_slash_an_enabled_page_and_an_active_301()
    {
        var views = await site.SignInAfterFirstRun();
        var other = await site.CreatePage(views, "other", 0);
        var page = Of(site.PageId(await site.CreatePage(views, "moved", 0)));
        var old = "/" + Unique("old");
        await views.Open("page-manager", page);
        // Posts a slug to redirect from and returns the message; an empty message means the
        // redirect was made.
        async Task<string> Create301(string from) => (string)(await views.Call("page-manager-create-301", page + "&name=" + from))["message"];

        // The five tries in order: no slug, a slug without its leading slash, the slug of an
        // enabled page, a new slug that succeeds, and that slug with a trailing slash. The last is
        // refused because the success stored the slug with the slash added, as the listed row
        // shows.
        var answers = new[] { await Create301(""), await Create301(old.TrimStart('/')), await Create301(other), await Create301(old), await Create301(old + "/") };
        var listed = Rows(await views.Tab("page-manager", "301s", page));

        Assert.Equal(new[]
        {
            "You must enter a slug to redirect from.",
            "The slug must start with a '/'",
            "An enabled page already exists with that slug. Please disable it or delete it.",
            "",
            "There is already an active 301 redirect with that same slug.",
        }, answers);
        Assert.Equal(old + "/", Assert.Single(listed).Fields["Redirect From"]);
    }

    /// <summary>
    /// A page linked the old way, by its spid and spidid fields, lists that item.
    /// </summary>
    [Fact]
    public async Task The_Linked_Items_tab_lists_the_page_linked_item_with_its_editor()
    {
        var views = await site.SignInAfterFirstRun();
        var id = site.PageId(await site.CreatePage(views, "linked", 0));
        // The /404/ page exists after the first run, so it serves as the item to link to.
        var notFound = site.PageId("/404/");
        // The spid and spidid fields are set one at a time through the generic update request,
        // which links the page to the /404/ page.
        await views.Call("update", $"spid=pages3&linkid={id}", new() { ["field"] = "spid", ["value"] = "pages3" });
        await views.Call("update", $"spid=pages3&linkid={id}", new() { ["field"] = "spidid", ["value"] = notFound.ToString() });
        await views.Open("page-manager", Of(id));

        // The tab must list exactly that one item, with its type, its id and an edit button for
        // it.
        var linked = Assert.Single(Rows(await views.Tab("page-manager", "LinkedItems", Of(id))));

        Assert.Equal(("pages3", notFound.ToString()), (linked.Fields["Type"], linked.Fields["Id"]));
        Assert.Contains($"data-edit-button data-spid=\"pages3\" data-id=\"{notFound}\"", linked.Html);
    }

    /// <summary>
    /// The template of a page of three sections: the first is switched off, the third moved to the
    /// top and the second deleted; a page made from it then has two sections, one shown.
    /// </summary>
    [Fact]
    public async Task Convert_to_Template_lists_the_template_whose_sections_are_switched_off_sorted_and_deleted()
    {
        var views = await site.SignInAfterFirstRun();
        var source = await site.CreatePage(views, "source", 3);
        var name = Unique("layout");

        // The response names the Pages Manager tab to refresh, templates, where the new template
        // is then found by name.
        var converted = await views.Call("pages-manager-CreateTemplate", "linkid=" + site.PageId(source), new() { ["name"] = name });
        var template = Row(await views.RefreshedTab("pages-manager", "templates"), "Template", name).Id;
        // Same appspid/appid form as Of, but for the pages-templates spid.
        var of = "appspid=pages-templates&appid=" + template;
        var manager = await views.Open("pages-template-manager", of);
        var sections = Rows(await views.Tab("pages-template-manager", "Sections", of)).Select(r => r.Id).ToArray();
        // Same three steps as on the page layout: switch off the first section, move the third to
        // the top, delete the second.
        await views.Call("pages-template-manager-toggle", $"{of}&tab=Sections&column=1&linkid={sections[0]}&active=0");
        await views.Call("pages-template-manager-table-sort", $"{of}&tab=Sections&linkid={sections[2]}&beforeid=0");
        await views.Call("pages-template-manager-delete-button", $"{of}&spid=pages-templates-sections&linkid={sections[1]}&fromtab=Sections&sure=1");
        var rows = Rows(await views.Tab("pages-template-manager", "Sections", of));
        var slug = "/" + Unique("from-template") + "/";
        // The page made from the template takes the template's two remaining sections with their
        // on/off state, so the public page shows 1.
        await views.Call("pages-manager-CreatePage", $"slug={slug}&templateid={template}");
        var page = Of(site.PageId(slug));
        await views.Open("page-manager", page);

        Assert.Equal("templates", (string)converted["responses"].Single()["tabName"]);
        Assert.Equal((name, "Page Template Manager"), ((string)manager["WindowTitle"], (string)manager["WindowSubTitle"]));
        Assert.Equal(3, sections.Length);
        Assert.Equal(new[] { (sections[2], (bool?)true), (sections[0], false) }, rows.Select(r => (r.Id, r.Checked)));
        Assert.Equal(new bool?[] { true, false }, Rows(await views.Tab("page-manager", "containers", page)).Select(r => r.Checked));
        Assert.Equal(1, await site.Sections(slug));
    }

    /// <summary>
    /// The editor of a page, of its section, and of the module's CSS entries, CSS and script
    /// files, compiler and media queries.
    /// </summary>
    [Fact]
    public async Task The_module_items_open_in_their_editors()
    {
        var views = await site.SignInAfterFirstRun();
        var id = site.PageId(await site.CreatePage(views, "edited", 1));
        await views.Open("pages3-css-manager");
        // Last needs at least one row in a table, since Max throws on an empty one. The CSS entry
        // and the script file are made here so their tables have a row to open.
        await views.Call("pages3-css-manager-create-css", "", new() { ["name"] = Unique("entry"), ["common"] = "p{margin:0;}" });
        await views.Open("pages3-javascript-manager");
        await views.Call("pages3-javascript-manager-UploadJavascriptFile", "", new() { ["url"] = "https://cdn.example/editor.js" });
        // Fails with the server's message when the editor does not answer OK. Otherwise it drops
        // unnamed tabs and maps each tab name to its fields as "field:type".
        async Task<Dictionary<string, string[]>> Editor(string spid, int item)
        {
            var answer = await views.Call("edit-get", $"spid={spid}&linkid={item}");
            Assert.True((string)answer["status"] == "OK", (string)answer["message"]);
            return answer["data"]["tabs"].Where(t => (string)t["name"] != "")
                .ToDictionary(t => (string)t["name"], t => t["fields"].Select(f => (string)f["field"] + ":" + (string)f["type"]).ToArray());
        }
        // The highest id in the table, taken as the newest item of that kind.
        int Last(string table) => program.Table(table).Query().Max(r => r.Get<int>("id"));

        // The raw page editor is read here, because the Page Layout field carries data that
        // Editor's "field:type" form drops: the page's single section and the section library.
        var pageEditor = await views.Call("edit-get", $"spid=pages3&linkid={id}");
        var layout = pageEditor["data"]["tabs"].Single(t => (string)t["name"] == "Page Layout")["fields"].Single();
        var section = (int)layout["pageContainers"].Single()["id"];

        Assert.Equal(new[] { "Page Layout", "Page Manager", "Page Settings" }, (await Editor("pages3", id)).Keys);
        // The library offers exactly one section, FourZeroFourPageSection.
        Assert.Equal(("pages3-page-layout", "FourZeroFourPageSection"), ((string)layout["type"], (string)layout["containerLibrary"]["containers"].Single()["section"]));
        Assert.Equal(new[] { "manager:app" }, (await Editor("pages3", id))["Page Manager"]);
        Assert.Equal(new[] { "name:text", "active:toggle", "cleanurl:text", "slug:text" }, (await Editor("pages3", id))["Page Settings"]);
        Assert.Equal(new[] { "searchbar:toggle" }, (await Editor("pages-section", section))["Search"]);
        Assert.Equal(new[] { "name:text", "common:css", "small:css", "medium:css", "large:css" }, (await Editor("custom-css", Last("customcss")))["Properties"]);
        Assert.Contains("fileurl:file", (await Editor("pages3-javascript-files", Last("pages3javascriptfiles")))["Properties"]);
        Assert.Contains("localrenaming:enum", (await Editor("pages3-javascript-compilers", Last("pages3javascriptcompilers")))["Properties"]);
        Assert.Contains("mq0_min:number-selector", (await Editor("pages3-mediaqueries", Last("pages3mediaqueries")))["Media Queries"]);
    }
}
