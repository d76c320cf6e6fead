/*
 * Signs in to the back office, makes site pages and drives the reports manager view to generate a
 * Pages report filtered by slug. The report comes back as a spreadsheet download, or as a mailed
 * attachment when its request runs as a cron job from the command line. Both paths are checked by
 * reading the cells of the first sheet. Every test filters on a slug of a page it just made, so
 * pages left by other tests on the shared program never show up in the single expected data row.
 */
using Newtonsoft.Json.Linq;
using Selmelio.OfficeOpenXml;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The reports manager (view reporting-reports-manager) and the report requests of the running
/// program, with the spreadsheets they make.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class ReportingTests(PlcServerProgram program)
{
    /// <summary>
    /// Action names are built from this view name plus a suffix, such as "-GenerateReport" or
    /// "-input".
    /// </summary>
    private const string View = "reporting-reports-manager";

    /// <summary>
    /// The cells of the first sheet of the spreadsheet, row by row.
    /// </summary>
    private static string[][] Cells(Stream xlsx)
    {
        using var package = new ExcelPackage(xlsx);
        var sheet = package.Workbook.Worksheets[1];
        // Dimension gives the used range and rows and columns are counted from 1. Empty cells
        // become null, so a header plus one page over three columns gives two arrays of three
        // strings.
        return Enumerable.Range(1, sheet.Dimension.Rows)
            .Select(r => Enumerable.Range(1, sheet.Dimension.Columns).Select(c => sheet.Cells[r, c].Value?.ToString()).ToArray()).ToArray();
    }

    /// <summary>
    /// A page of the site at a new slug, made through the pages manager; the slug.
    /// </summary>
    private async Task<string> CreatePage(BackOfficeViews views)
    {
        await views.Open("pages-manager");
        return await new PublicSite(program).CreatePage(views, "press", 0);
    }

    /// <summary>
    /// Generates the Pages report with the Id, Name and Slug columns for the pages whose slug
    /// contains the text; the address the browser is sent to for the download.
    /// </summary>
    private static async Task<string> GeneratePagesReport(BackOfficeViews views, int report, string slugContains) =>
        (string)(await views.Call(View + "-GenerateReport", $"linkid={report}&p_id=1&p_name=1&p_slug=1&q_slug=1&q_slug_op=2&q_slug_va={slugContains}"))["responses"].Single(r => (string)r["type"] == "redirect")["Url"];

    /// <summary>
    /// Matches the row whose link text is exactly the name. Single fails if no row matches or if
    /// several do.
    /// </summary>
    private static int ReportId(string tab, string name) => Rows(tab).Single(r => r.Html.Contains(">" + name + "</a>")).Id;

    [Fact]
    public async Task The_reports_button_opens_the_declared_reports_and_generate_report_downloads_a_spreadsheet()
    {
        var views = await SignIn(program);
        var slug = await CreatePage(views);
        // A second page whose slug must not match the filter, so the report shows that the query
        // really narrows the rows.
        await CreatePage(views);

        // The slider is read to find the Reports button in the section that also holds the Users
        // Manager button.
        var slider = await BackOffice.Get(program.Http, "argylefox-slider", views.Sid);
        var view = await views.Open(View);
        var reports = await views.Tab(View, "Reports");
        var pages = ReportId(reports, "Pages");
        // Asks for the input form of the GenerateReport action, which describes the generator's
        // tabs and fields.
        var form = await views.Call(View + "-input", $"appaction={View}-GenerateReport&linkid={pages}");
        // The slug's slashes are trimmed: "/press-x/" becomes "press-x", the text the slug must
        // contain.
        var url = await GeneratePagesReport(views, pages, slug.Trim('/'));
        // The redirect address starts with '/'. Trimming it keeps the request relative to the
        // HttpClient's base address instead of the host root.
        var download = await program.Http.GetAsync(url.TrimStart('/'));
        var noReport = await views.Call(View + "-GenerateReport", "linkid=999999");

        Assert.Contains("Reports", slider["data"]["groups"].SelectMany(g => g["sections"]).Single(s => s["buttons"].Any(b => (string)b["label"] == "Users Manager"))["buttons"].Select(b => (string)b["label"]));
        Assert.Equal("Reports Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "Reports" }, Tabs(view));
        Assert.DoesNotContain(view["Buttons"], b => (string)b["Label"] == "Create Report...");
        Assert.Equal(new[] { "Pages", "Visitors" }, Rows(reports).Select(r => System.Text.RegularExpressions.Regex.Match(r.Html, ">([^<]+)</a>").Groups[1].Value).Order());
        Assert.Equal("Pages Report Generator", (string)form["data"]["title"]);
        // The form has no top-level fields; its fields sit on the two tabs checked next.
        Assert.Empty(form["data"]["fields"]);
        Assert.Equal(new[] { "Select Columns", "Query" }, form["data"]["tabs"].Select(t => (string)t["title"]));
        Assert.Contains("p_slug", form["data"]["tabs"][0]["fields"].Select(f => (string)f["variable"]));
        Assert.Superset(new HashSet<string> { "q_slug", "q_slug_op", "q_slug_va" }, form["data"]["tabs"][1]["fields"].Select(f => (string)f["variable"]).ToHashSet());
        Assert.Equal("Pages.xlsx", download.Content.Headers.ContentDisposition.FileName);
        var cells = Cells(await download.Content.ReadAsStreamAsync());
        Assert.Equal(new[] { "Id", "Name", "Slug" }, cells[0]);
        // Exactly one data row must match, and its third column holds the slug with its slashes.
        Assert.Equal(slug, Assert.Single(cells.Skip(1))[2]);
        Assert.Equal("Report not found", (string)noReport["message"]);
    }

    [Fact]
    public async Task A_report_request_run_as_a_cron_job_on_the_command_line_is_emailed_with_its_spreadsheet()
    {
        var views = await SignIn(program);
        // Mail is set up first so the job has a way to send the report.
        await EmailsTests.ConfigureMail(program, views);
        var slug = await CreatePage(views);
        await views.Open(View);
        var url = await GeneratePagesReport(views, ReportId(await views.Tab(View, "Reports"), "Pages"), slug.Trim('/'));
        // The request id is taken from the reportrequest parameter of the download address.
        var request = BackOffice.Match(url, "reportrequest=([0-9]+)");
        // The job StartAsJob queues for a report that requires one: the request's id in its settings.
        Assert.True(program.Table("sitepagescronjobs").Insert(new() { ["script"] = "reporting-report-request", ["settings"] = $"{{\"Id\":{request}}}" }, out var job, out var error), error);

        // Runs the program as a separate command with the cron-job action and the job's id, then
        // waits for its output and exit code.
        var (output, exitCode) = await program.Run(null, "-action", "cron-job", "-id", job.Id.ToString());

        Assert.Equal(0, exitCode);
        Assert.Contains("100% The report has been emailed.", output);
        var mail = program.Smtp.To(PlcServerProgram.AdminEmail).Last();
        Assert.Equal(("Here is the report: Pages", "Please see attached"), (mail.Subject, mail.HtmlBody.Trim()));
        var attachment = (MimeKit.MimePart)mail.Attachments.Single();
        Assert.Equal("Pages.xlsx", attachment.ContentType.Name);
        using var xlsx = new MemoryStream();
        // DecodeTo undoes the attachment's transfer encoding. The position is rewound so the
        // package reads from the first byte.
        attachment.Content.DecodeTo(xlsx);
        xlsx.Position = 0;
        var cells = Cells(xlsx);
        Assert.Equal(new[] { "Id", "Name", "Slug" }, cells[0]);
        Assert.Equal(slug, Assert.Single(cells.Skip(1))[2]);
        // The job row is marked ended once the run completes.
        Assert.Equal("1", program.Table("sitepagescronjobs").Query(new() { ["id"] = job.Id.ToString() }, 0).Single().Get("ended"));
    }
}
