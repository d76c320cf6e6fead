/*
 * Drives the site-wide actions of the Pages Manager: creating pages and moving them to new slugs,
 * cleaning up pages that share a slug, switching pages off or deleting them, importing redirects
 * and downloading reports. Each result is checked on the public site, through PublicSite's status
 * codes, redirects and slug lookups, or in the downloaded workbook read with FirstSheet. The
 * import goes through two requests: a file upload that returns a code, and the import action,
 * which receives that code as __upload__.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Selmelio.OfficeOpenXml;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The Pages Manager's actions on the site's pages and redirects, each checked on the public site
/// or in the file it downloads.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class PagesManagerTests(PlcServerProgram program)
{
    private readonly PublicSite site = new(program);

    /// <summary>
    /// Opens the bytes of a downloaded xlsx and returns the worksheet at index 1.
    /// </summary>
    private static ExcelWorksheet FirstSheet(byte[] xlsx) => new ExcelPackage(new MemoryStream(xlsx)).Workbook.Worksheets[1];

    /// <summary>
    /// Create Page takes the slug as typed, in any case and without its slashes.
    /// </summary>
    [Fact]
    public async Task Edit_Slug_and_Regenerate_Slugs_move_a_page_to_its_new_address()
    {
        var views = await site.SignInAfterFirstRun();
        var shop = Unique("shop");
        // For example, a slug typed as "SHOP/Hats" becomes the page at /shop/hats/: lower case,
        // with leading and trailing slashes added.
        await views.Call("pages-manager-CreatePage", $"slug={shop.ToUpper()}/Hats");
        var id = site.PageId($"/{shop}/hats/");
        // A slug of "/" alone counts as no slug and is refused.
        var noSlug = await views.Call("pages-manager-CreatePage", "slug=/");

        var row = Rows(await views.Tab("pages-manager", "pages")).Single(r => r.Id == id);
        // "Winter Caps" becomes winter-caps, and the old address /hats/ then answers 404.
        var edited = await views.Call(row.Action("EditSlug"), $"spid=pages3&linkid={id}", new() { ["cleanurl"] = "Winter Caps" });
        var moved = await site.Answers($"/{shop}/winter-caps/");
        var before = await site.Get($"/{shop}/hats/");
        // Changing the clean url field alone does not move the page: /beanies/ answers 404 until
        // GenerateSlugs rebuilds every slug.
        await views.Call("update", $"spid=pages3&linkid={id}", new() { ["field"] = "cleanurl", ["value"] = "beanies" });
        var stale = await site.Get($"/{shop}/beanies/");
        var regenerated = await views.Call("pages-manager-GenerateSlugs");

        Assert.Equal("You must enter a page slug.", (string)noSlug["message"]);
        Assert.Equal("This page's slug has been updated.", Toast(edited));
        Assert.True(moved);
        Assert.Equal((HttpStatusCode.NotFound, HttpStatusCode.NotFound), (before.StatusCode, stale.StatusCode));
        Assert.Equal("All page slugs have been regenerated.", Toast(regenerated));
        Assert.Equal(id, await site.PageAt($"/{shop}/beanies/"));
    }

    /// <summary>
    /// The kept page is the older one; the other takes its clean url with a number.
    /// </summary>
    [Fact]
    public async Task Run_Clean_Up_gives_a_page_that_shares_a_slug_an_address_of_its_own()
    {
        var views = await site.SignInAfterFirstRun();
        var kept = await site.CreatePage(views, "kept", 0);
        var copy = await site.CreatePage(views, "copy", 0);
        var copyId = site.PageId(copy);
        // Gives copy the same slug as kept, so two pages share one address.
        await views.Call("update", $"spid=pages3&linkid={copyId}", new() { ["field"] = "slug", ["value"] = kept });

        await views.Call("pages-manager-clean-up");

        Assert.Equal(site.PageId(kept), await site.PageAt(kept));
        // For example, a copy made at /copy-ab/ is moved to /copy-ab-2/, while the older page
        // keeps the shared slug.
        Assert.Equal(copyId, await site.PageAt(copy.TrimEnd('/') + "-2/"));
    }

    [Fact]
    public async Task A_page_switched_off_or_deleted_answers_404_and_the_404s_tab_counts_its_path()
    {
        var views = await site.SignInAfterFirstRun();
        var off = await site.CreatePage(views, "off", 0);
        var gone = await site.CreatePage(views, "gone", 0);
        var goneId = site.PageId(gone);

        // column=0 is the active column of the pages tab, and active=0 switches the page off.
        await views.Call("pages-manager-toggle", $"tab=pages&column=0&linkid={site.PageId(off)}&active=0");
        await views.Call("pages-manager-delete-button", $"spid=pages3&linkid={goneId}&fromtab=pages&sure=1");
        // The switched-off page is requested twice and the deleted one once, giving the counts 2
        // and 1 in the 404s tab.
        var answers = new[] { await site.Get(off), await site.Get(off), await site.Get(gone) };
        var counted = await views.RefreshedTab("pages-manager", "404s");

        Assert.All(answers, a => Assert.Equal(HttpStatusCode.NotFound, a.StatusCode));
        Assert.Equal("2", Row(counted, "Requested Path", off).Fields["Times Requested"]);
        Assert.Equal("1", Row(counted, "Requested Path", gone).Fields["Times Requested"]);
        Assert.DoesNotContain(Rows(await views.Tab("pages-manager", "pages")), r => r.Id == goneId);
    }

    /// <summary>
    /// The redirects come from the upload of a spreadsheet: label, old url, new url on sheet 1.
    /// </summary>
    [Fact]
    public async Task Import_Redirects_reads_the_first_sheet_and_its_redirects_answer()
    {
        var views = await site.SignInAfterFirstRun();
        var target = await site.CreatePage(views, "target", 0);
        var (first, second) = ("/" + Unique("old"), "/" + Unique("older"));
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add("Redirects");
        // No header row: each row holds label, old url and new url in columns 1 to 3, with the
        // target written without its trailing slash.
        foreach (var (row, label, from) in new[] { (1, "First", first), (2, "Second", second) })
            (sheet.Cells[row, 1].Value, sheet.Cells[row, 2].Value, sheet.Cells[row, 3].Value) = (label, from, target.TrimEnd('/'));
        var files = await BackOfficeFiles.SignIn(program);
        async Task<JObject> Import(string name, byte[] bytes)
        {
            // The upload request answers with a code in value, and the import finds the file by
            // that code.
            var code = (string)(await files.Json("do-upload", "", BackOfficeFiles.File("file", name, bytes)))["value"];
            return await views.Call("pages-manager-import-redirects", "", new() { ["__upload__"] = code });
        }

        var imported = await Import("redirects.xlsx", package.GetAsByteArray());
        // A text file with the same columns is refused, since only xlsx is accepted.
        var wrongType = await Import("redirects.txt", "LABEL,OLDURL,NEWURL"u8.ToArray());
        var listed = await views.Tab("pages-manager", "Redirects");

        Assert.Equal("OK", (string)imported["status"]);
        Assert.Equal("An invalid file was uploaded.  Only 'xlsx' files are allowed.", (string)wrongType["message"]);
        // A request to the old url with its trailing slash answers 301 with the target page's
        // slug.
        Assert.Equal((HttpStatusCode.MovedPermanently, target), await site.Redirect(first + "/"));
        Assert.Equal((HttpStatusCode.MovedPermanently, target), await site.Redirect(second + "/"));
        Assert.Equal(target, Row(listed, "From", second + "/").Fields["To"]);
    }

    /// <summary>
    /// Broken links are the site-relative links of a page and its sections that are neither a page
    /// nor a file; stale content lists the pages by their last update, oldest first, "Never" for
    /// none.
    /// </summary>
    [Fact]
    public async Task The_broken_links_and_stale_content_reports_download_their_rows_as_xlsx()
    {
        var views = await site.SignInAfterFirstRun();
        var page = await site.CreatePage(views, "links", 0);
        var id = site.PageId(page);
        var missing = "/" + Unique("missing") + "/";
        // The body links to one address that is no page and to /404/, which is a page, so only the
        // first should be reported.
        await views.Call("update", $"spid=pages3&linkid={id}", new() { ["field"] = "body", ["value"] = $"<a href=\"{missing}\">gone</a> <a href=\"/404/\">here</a>" });
        var view = await views.Open("pages-manager");

        // Each report button answers with a redirect, which is followed to the download itself.
        var broken = await views.FollowRedirect(await views.Call(Button(view, "Broken Links Report")));
        var stale = await views.FollowRedirect(await views.Call(Button(view, "Stale Content Report")));
        var links = FirstSheet(await broken.Content.ReadAsByteArrayAsync());
        var dates = FirstSheet(await stale.Content.ReadAsByteArrayAsync());
        // Reads columns 1, 2 and 4 of each row: the item's spid, its id and the link.
        var brokenRows = Enumerable.Range(1, links.Dimension.Rows).Select(r => (links.Cells[r, 1].Text, links.Cells[r, 2].Text, links.Cells[r, 4].Text)).ToArray();
        var staleRows = Enumerable.Range(1, dates.Dimension.Rows).Select(r => (Slug: dates.Cells[r, 1].Text, Date: dates.Cells[r, 2].Value)).ToList();
        var row = staleRows.FindIndex(r => r.Slug == page);

        Assert.Equal(("BrokenLinks.xlsx", "StaleContent.xlsx"), (broken.Content.Headers.ContentDisposition.FileName, stale.Content.Headers.ContentDisposition.FileName));
        Assert.Contains(("pages3", id.ToString(), missing), brokenRows);
        Assert.DoesNotContain(brokenRows, r => r.Item3 == "/404/");
        // The stale report holds the last update as a spreadsheet date number, here today, since
        // the body was updated just now.
        Assert.Equal(DateTime.Today, DateTime.FromOADate((double)staleRows[row].Date).Date);
        // Oldest first puts never-updated pages, such as the home page /, ahead of this page.
        Assert.Contains(staleRows.Take(row), r => (string)r.Date == "Never" && r.Slug == "/");
    }
}
