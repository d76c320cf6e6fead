/*
 * Works the back-office managers of the site's stylesheet, scripts, web resource packs and library
 * containers, then checks each change in what the site serves or writes to disk. PublicSite maps
 * site paths to local files and fetches page HTML, so the rebuilt style-overrides.css and
 * merged.min.js can be read straight from disk after the rebuild actions. Names come from Unique,
 * so rows made by other tests on the shared program can be told apart. The resource-pack test
 * switches the VideoJS pack on and then off again, which leaves the pack excluded as it was at the
 * start.
 */
using System.Net;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The managers of the site's stylesheet, scripts, resource packs and page containers, each
/// checked in the files the site serves.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class SiteFilesManagersTests(PlcServerProgram program)
{
    /// <summary>
    /// Reads the served pages and maps site paths, such as "/js/merged.min.js", to files on disk.
    /// </summary>
    private readonly PublicSite site = new(program);

    [Fact]
    public async Task Font_styles_and_css_entries_are_listed_and_written_into_the_site_stylesheet()
    {
        var views = await SignIn(program);
        await views.Open("pages3-css-manager");
        // The selector gets a leading dot, so it is a class selector.
        var (selector, entry) = ("." + Unique("lead"), Unique("entry"));

        // An empty name is refused with a message.
        var noSelector = await views.Call("pages3-css-manager-create-site-font-style", "", new() { ["name"] = "" });
        await views.Call("pages3-css-manager-create-site-font-style", "", new() { ["name"] = selector, ["fontsize"] = "1.5", ["css"] = "letter-spacing:2px;" });
        await views.Call("pages3-css-manager-create-css", "", new() { ["name"] = entry, ["common"] = selector + " em{color:red;}" });
        // The stylesheet is read only after the rebuild has written it.
        var rebuilt = await PublicSite.RebuildStylesheet(views);
        var stylesheet = File.ReadAllText(site.Local("/files/css/style-overrides.css"));

        Assert.Equal("You must enter a selector.", (string)noSelector["message"]);
        Assert.Equal("CSS file has finished writing with no errors.", Toast(rebuilt));
        // The file is written in compact form: the font size gains "px" and the trailing semicolon
        // is dropped.
        Assert.Contains(selector + "{font-size:1.5px;letter-spacing:2px}", stylesheet);
        Assert.Contains(selector + " em{color:red}", stylesheet);
        // The Size column shows the font size as entered, without a unit.
        Assert.Equal("1.5", Rows(await views.Tab("pages3-css-manager", "fontstyles")).Single(r => r.Html.Contains($">{selector}</span>")).Fields["Size"]);
        Assert.Contains(Rows(await views.RefreshedTab("pages3-css-manager", "CSSEntries")), r => r.Fields["Description"] == entry);
    }

    /// <summary>
    /// A CSS file goes into the head of every page; the favicon must be an .ico file.
    /// </summary>
    [Fact]
    public async Task An_uploaded_css_file_is_linked_by_the_pages_and_an_ico_file_becomes_the_favicon()
    {
        var views = await site.SignInAfterFirstRun();
        var page = await site.CreatePage(views, "styled", 0);
        await views.Open("pages3-css-manager");
        var files = await BackOfficeFiles.SignIn(program);
        var name = Unique("theme");
        // Uploads the bytes and returns the upload's "value", which the manager actions then take
        // as the file field.
        async Task<string> Upload(string file, byte[] bytes) => (string)(await files.Json("do-upload", "", BackOfficeFiles.File("file", file, bytes)))["value"];
        // These exact bytes must come back from /favicon.ico.
        var icon = new byte[] { 0, 0, 1, 0, 1, 0, 16, 16 };

        await views.Call("pages3-css-manager-UploadCSSFile", "", new() { ["cssfile"] = await Upload(name + ".css", ".theme{margin:0}"u8.ToArray()), ["name"] = name });
        var favicon = await views.Call("pages3-css-manager-upload-favicon", "", new() { ["__upload__"] = await Upload("site.ico", icon) });
        // A PNG upload is refused, because only an .ico file is taken.
        var notIcon = await views.Call("pages3-css-manager-upload-favicon", "", new() { ["__upload__"] = await Upload("site.png", BackOfficeFiles.Png(2, 2)) });
        var row = Row(await views.RefreshedTab("pages3-css-manager", "CssFiles"), "Description", name);

        // Pages link the uploaded file with a "_d=" parameter after its address.
        Assert.Contains($"<link type=\"text/css\" rel=\"stylesheet\" href=\"/files/public-files/pages3-css-files/{name}.css?_d=", await site.Html(page));
        Assert.Contains($"href=\"/files/public-files/pages3-css-files/{name}.css\"", row.Html);
        Assert.Equal("Your new favicon has been installed.", Toast(favicon));
        Assert.Equal(icon, await (await site.Get("/favicon.ico")).Content.ReadAsByteArrayAsync());
        Assert.Equal("Invalid file uploaded. It must be an .ico file.", (string)notIcon["message"]);
    }

    /// <summary>
    /// A script file is an external URL in the head of the pages; the bundle is rebuilt by the
    /// default compiler.
    /// </summary>
    [Fact]
    public async Task Script_files_go_into_the_pages_and_the_default_compiler_rebuilds_the_bundle()
    {
        var views = await site.SignInAfterFirstRun();
        var page = await site.CreatePage(views, "scripted", 0);
        var url = $"https://cdn.example/{Unique("widget")}.js";
        await views.Open("pages3-javascript-manager");
        // Exactly one compiler is listed, and it is the one set as default below.
        var compiler = Rows(await views.Tab("pages3-javascript-manager", "Compilers")).Single();

        await views.Call("pages3-javascript-manager-UploadJavascriptFile", "", new() { ["url"] = url });
        var head = await site.Html(page);
        // The bundle is deleted first, so finding it afterwards shows that the rebuild wrote it.
        File.Delete(site.Local("/js/merged.min.js"));
        var rebuilt = await views.Call("pages3-javascript-manager-RebuildJavascript");
        var setDefault = await views.Call("pages3-javascript-manager-SetCompilerAsDefault", "linkid=" + compiler.Id);
        // An id that matches no compiler gives the not-found message.
        var missing = await views.Call("pages3-javascript-manager-SetCompilerAsDefault", "linkid=999999");

        Assert.Contains($"<script type=\"text/javascript\" src=\"{url}?_d=", head);
        Assert.Contains(Rows(await views.RefreshedTab("pages3-javascript-manager", "JavascriptFiles")), r => r.Fields["Description"] == url);
        Assert.Equal("Javascript file has finished writing with no errors.", Toast(rebuilt));
        Assert.Contains("window._installedJavascriptResources=[", File.ReadAllText(site.Local("/js/merged.min.js")));
        Assert.Equal("AjaxMin has been set as the default.", Toast(setDefault));
        // The check icon marks the compiler as the default.
        Assert.Contains("<i class=\"fa fa-check\"></i>", Rows(await views.Tab("pages3-javascript-manager", "Compilers")).Single().Html);
        Assert.Equal("JavascriptCompiler not found.", (string)missing["message"]);
    }

    /// <summary>
    /// The bundle takes the scripts of the packs included in the compile, once the page cache is
    /// cleared; the video player pack is left out by default.
    /// </summary>
    [Fact]
    public async Task Web_resource_packs_included_in_the_compile_put_their_scripts_in_the_bundle_in_their_order()
    {
        var views = await SignIn(program);
        await views.Open("pages3-WebResourcesManager");
        // Each manager view is opened before its actions are called below.
        await views.Open("pages-manager");
        await views.Open("pages3-javascript-manager");
        var packs = Rows(await views.Tab("pages3-WebResourcesManager", "WebResourcePacks"));
        var video = packs.Single(r => r.Html.Contains(">VideoJS<"));
        // Sets the pack's include column to the given state, then clears the page cache and
        // rebuilds the bundle, and returns the bundle's text. Without the cache clear, the state
        // of the packs would not reach the bundle.
        async Task<string> Include(int active)
        {
            await views.Call("pages3-WebResourcesManager-toggle", $"tab=WebResourcePacks&column=1&linkid={video.Id}&active={active}");
            await views.Call("pages-manager-clear-cache");
            await views.Call("pages3-javascript-manager-RebuildJavascript");
            return File.ReadAllText(site.Local("/js/merged.min.js"));
        }

        var included = await Include(1);
        // Sorting with beforeid=0 moves the pack to the top, which the check on sorted[0] relies
        // on.
        await views.Call("pages3-WebResourcesManager-table-sort", $"tab=WebResourcePacks&linkid={video.Id}&beforeid=0");
        var sorted = Rows(await views.Tab("pages3-WebResourcesManager", "WebResourcePacks"));
        // The pack is switched off again, back to the excluded state it was read in.
        var left = await Include(0);

        // Read before any toggle, so it shows the pack's default.
        Assert.Equal(false, video.Checked);
        Assert.Contains("\"/remote/?action=resource-js&url=/functions/modules/pages3/plugins/videojs/v8/videojs.js\"", included);
        Assert.Equal(video.Id, sorted[0].Id);
        Assert.DoesNotContain("videojs.js", left);
    }

    /// <summary>
    /// A container deleted from the library comes back with the scan of the module's page
    /// sections; the clean up counts what it deletes.
    /// </summary>
    [Fact]
    public async Task Scan_for_new_Containers_installs_a_deleted_container_and_Run_Clean_Up_reports_its_counts()
    {
        var views = await SignIn(program);
        await views.Open("library-sections-manager");
        // The 404 page section's container row, which is deleted and then brought back.
        var container = Row(await views.Tab("library-sections-manager", "library-containers"), "Name", "FourZeroFourPageSection");

        // The delete call carries the row's spid and id, the tab it comes from and the
        // confirmation flag.
        await views.Call("library-sections-manager-delete-button", $"spid={container.Spid}&linkid={container.Id}&fromtab=library-containers&sure=1");
        var deleted = Rows(await views.Tab("library-sections-manager", "library-containers"));
        // The scan reinstalls the deleted container from the module's page sections.
        await views.Call("library-sections-manager-install");
        var scanned = await views.Tab("library-sections-manager", "library-containers");
        var cleanUp = await views.Call("library-sections-manager-CleanUp");

        Assert.DoesNotContain(deleted, r => r.Fields["Name"] == "FourZeroFourPageSection");
        Assert.Equal("pages3", Row(scanned, "Name", "FourZeroFourPageSection").Fields["Module"]);
        // With nothing left to remove, both counts are 0.
        Assert.Equal("Deleted 0 Containers.<br />Deleted 0 Duplicates.", (string)cleanUp["message"]);
    }
}
