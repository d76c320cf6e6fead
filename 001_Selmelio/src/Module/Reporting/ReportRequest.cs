using System.IO;
using Selmelio.Core;
using Selmelio.Module.Emails;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Reporting;

/// <summary>
/// One request to generate a report: which report, for which dates, for whom, and the answers
/// given to the report's own fields. The file is made when the request is downloaded or, for a
/// report that needs a cron job, made by the job and emailed to the person who asked.
/// </summary>
public class ReportRequest : OfItem
{
    public const string Spid = "reporting-report-requests";
    public const string ReportIdKey = "reportid";

    /// <summary>
    /// The cron job action that generates a request and emails it.
    /// </summary>
    public const string CronJobAction = "reporting-report-request";

    public ReportRequest(DatastoreItem datastoreItem) : base(datastoreItem)
    {
    }

    private API API => WEBSITE.ReportingAPI();

    public int ReportId => Data.Get<int>(ReportIdKey);
    public DateTime StartDate => Data.Get<DateTime>("starts");
    public DateTime EndDate => Data.Get<DateTime>("ends");

    /// <summary>
    /// Where the report of a cron job is sent.
    /// </summary>
    public string UserEmail => Data.Get("useremail");

    /// <summary>
    /// The report requested, or null when it no longer exists.
    /// </summary>
    public Report Report => API.Reports.Get(ReportId);

    /// <summary>
    /// Makes the file of the report for this request.
    /// </summary>
    public bool Generate(Action<double, string> logger, out Excel.File file, out string errorMessage)
    {
        var report = Report;
        if (report == null)
        {
            file = null;
            errorMessage = $"report [{ReportId}] not found";
            return false;
        }
        if (!report.IsValid(out errorMessage))
        {
            file = null;
            errorMessage = $"the report is not valid because {errorMessage}";
            return false;
        }
        return report.Generate(this, logger ?? ((pct, message) => { }), out file, out errorMessage);
    }

    /// <summary>
    /// The name the file is given: the document title, made fit for a file name.
    /// </summary>
    public string GetFilename()
    {
        var title = Report?._GetDocumentTitle(this) ?? $"Report {Id}";
        var invalid = Path.GetInvalidFileNameChars();
        var name = new string(title.Select(c => invalid.Contains(c) || c == '/' ? '-' : c).ToArray()).Trim();
        return name.OrDefault($"Report {Id}") + ".xlsx";
    }

    /// <summary>
    /// Makes the file and sends it to the browser as a download.
    /// </summary>
    public bool DownloadTo(WebsiteRequest req, out string errorMessage)
    {
        if (!Generate(null, out var file, out errorMessage))
        {
            return false;
        }
        file.SendAs(req, GetFilename());
        errorMessage = null;
        return true;
    }

    /// <summary>
    /// Starts a cron job that makes the file and emails it to UserEmail.
    /// </summary>
    public bool StartAsJob(WebsiteRequest req, out string errorMessage)
    {
        if (UserEmail.IsEmpty() || !UserEmail.IsEmail())
        {
            errorMessage = $"the report cannot be emailed because [{UserEmail}] is not an email address";
            return false;
        }
        var jobber = WEBSITE.JOBBERS.Jobber.Create();
        var cronJob = WEBSITE.CRONJOBS.Create(jobber, CronJobAction, new Serializable { Id = Id });
        return WEBSITE.SERVICE.Run(cronJob, out errorMessage);
    }

    /// <summary>
    /// Makes the file, attaches it to an email to UserEmail and sends it; the sink receives the
    /// progress (0 to 100) and what is being done.
    /// </summary>
    public bool SendTo(Action<double, string> messageSink, out string errorMessage)
    {
        messageSink ??= (pct, message) => { };
        var report = Report;
        if (report == null)
        {
            errorMessage = $"report [{ReportId}] not found";
            return false;
        }
        if (!Generate((pct, message) => messageSink(pct * 90, message), out var file, out errorMessage))
        {
            return false;
        }

        messageSink(90, "Saving the report...");
        var url = $"/files/temp/reporting/{16.RandomString()}/{GetFilename()}";
        var saved = file.SaveTo(new FileInfo(WEBSITE.FILESYSTEM.EnsureLocalPath(url)));
        if (!saved)
        {
            errorMessage = $"could not save the report because {saved.ErrorMessage}";
            return false;
        }

        messageSink(95, $"Emailing the report to {UserEmail}...");
        var emails = WEBSITE.EmailsAPI().Emails;
        var email = emails.Create(report.GetEmailSubject(this), report.GetEmailBody(this), UserEmail);
        email.Attachments.Add(new EmailAttachment.Info { Url = url, Filename = GetFilename() });
        if (!email.Send(out errorMessage))
        {
            errorMessage = $"could not email the report because {errorMessage}";
            return false;
        }

        messageSink(100, "The report has been emailed.");
        errorMessage = null;
        return true;
    }

    public class Model : OfItemData<ReportRequest>
    {
        /// <summary>
        /// The email of the signed-in user of a back-office request; none otherwise.
        /// </summary>
        public Model(Type requestType, Report report, WebsiteRequest req)
            : this(requestType, report, req, (req as ArgyleFoxRequest)?.Session?.User?.Email)
        {
        }

        /// <summary>
        /// Reads the dates ("starts", "ends") and keeps every answer of the request (query string
        /// and posted values, the posted ones winning) as the request's custom data.
        /// </summary>
        public Model(Type requestType, Report report, WebsiteRequest req, string userEmail)
        {
            TypeName = requestType.FullName;
            ReportId = report.Id;
            Name = report.Name;
            UserEmail = userEmail;

            CustomData = new Dictionary<string, string>();
            foreach (var pair in req.QueryString ?? new Dictionary<string, string>()) CustomData[pair.Key] = pair.Value;
            foreach (var pair in req.Post ?? new Dictionary<string, string>()) CustomData[pair.Key] = pair.Value;

            StartDate = CustomData.Get<DateTime>("starts");
            EndDate = CustomData.Get<DateTime>("ends");
        }

        [JsonProperty("__typename__")] public string TypeName { get; set; }
        [JsonProperty(ReportIdKey)] public int ReportId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("starts")] public DateTime StartDate { get; set; }
        [JsonProperty("ends")] public DateTime EndDate { get; set; }
        [JsonProperty("useremail")] public string UserEmail { get; set; }

        /// <summary>
        /// The answers of the request, by variable.
        /// </summary>
        [JsonIgnore] public Dictionary<string, string> CustomData { get; }

        [JsonProperty("__custom__")] public string CustomDataJson => JsonConvert.SerializeObject(CustomData);
    }

    /// <summary>
    /// The settings of the cron job that runs a request.
    /// </summary>
    public class Serializable : iSerializable
    {
        public int Id { get; set; }
    }
}
