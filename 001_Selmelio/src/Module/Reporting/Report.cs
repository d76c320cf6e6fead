/*
 * Defines the base for reports that are configured as datastore items, prompt a user for
 * parameters and generate an Excel file. Report supplies titles, email text and the prompt form,
 * and turns a submitted request into a stored ReportRequest. ReportAbstract<T> fixes the
 * generation order: a sheet named by the document title, a header row of column labels in row 1,
 * then values from row 2. Report<T> fills those values by fetching items through GetItems and
 * writing one row per item via typed columns.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Excel;
using Selmelio.OfficeOpenXml;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Selmelio.Module.Reporting;

public abstract class Report : OfItem
{
    public const string Spid = "reporting-reports";
    public bool IsDateRangeEnabled { get; set; } = true;
    public Report(DatastoreItem datastoreItem) : base(datastoreItem) { _Requests = ApplicationExtensions.GetLazy(() => new ReportRequests(this)); }
    public override string Name => GetType().ToLabel();
    Lazy<ReportRequests> _Requests { get; }
    public ReportRequests Requests => _Requests.Value;
    public bool RequiresCronJob { get; set; }
    

    public abstract bool IsValid(out string errorMessage);

    public virtual string GetDocumentTitle(ReportRequest data) { return Name; }
    /// <summary>
    /// Appends the request's dates to the subclass title unless the date range is disabled; an
    /// unset date (IsNever) is left out, so a start alone gives "Name start" and both give "Name
    /// start to end".
    /// </summary>
    internal string _GetDocumentTitle(ReportRequest data)
    {
        var sb = new System.Text.StringBuilder(GetDocumentTitle(data));
        if (!IsDateRangeEnabled) { return sb.ToString(); }
        if (!data.StartDate.IsNever()) { sb.Append($" {data.StartDate.ToSimpleDateFormat()}"); }
        if (!data.EndDate.IsNever()) { sb.Append($" to {data.EndDate.ToSimpleDateFormat()}"); }
        return sb.ToString();
    }
    /// <summary>
    /// Uses GetDocumentTitle, so the subject carries no dates.
    /// </summary>
    public virtual string GetEmailSubject(ReportRequest data) { return "Here is the report: " + GetDocumentTitle(data); }
    public virtual string GetEmailBody(ReportRequest data) { return "Please see attached"; }

    public abstract void AddTo(Input input);
    public abstract void AddTo(Editor editor);
    public virtual void OnEditor(Editor editor)
    {
        editor.Tabs.Properties.AddFields(Spid, Id,
            new TextField("name", "Title")
            );
        AddTo(editor);
    }
    public Input GetInput()
    {
        var input = new Input()
        {
            Width = 1000,
            Title = $"{Name} Report Generator",
            Type = Input.Types.Prompt
        };
        // The keys starts and ends name the date values in the submitted form.
        if (this.IsDateRangeEnabled)
        {
            input.AddField("Start Date", InputFieldTypes.Calendar, "starts");
            input.AddField("End Date", InputFieldTypes.Calendar, "ends");
        }
        // Subclass fields are added after the date fields.
        AddTo(input);
        return input;
    }

    public abstract bool Generate(ReportRequest data, Action<double, string> logger, out Excel.File file, out string errorMessage);

    public virtual bool ReceiveInput(ArgyleFoxRequest req, out ReportRequest reportRequest, out string errorMessage)
    {
        var model = ToModel(req);
        // Always succeeds here; overrides can validate and return false with a message.
        reportRequest = Requests.Create(model);
        errorMessage = null;
        return true;
    }

    /// <summary>
    /// Passes the session user's email into the request model.
    /// </summary>
    public virtual ReportRequest.Model ToModel(ArgyleFoxRequest req) { return ToModel(req, req.Session.User.Email); }
    public virtual ReportRequest.Model ToModel(WebsiteRequest req, string userEmailAddress)
    {
        return new ReportRequest.Model(typeof(ReportRequest), this, req, userEmailAddress);
    }

    public class Model : OfItemData<Report>
    {
        public Model(Type type)
        {
            TypeName = type.FullName;
        }

        [JsonProperty("__typename__")]
        public string TypeName { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }

        public static Input GetCreateInput(API api)
        {
            var input = new Input
            {
                Title = "Create a new Report",
                Type = Input.Types.Prompt,
                NumberOfColumns = 1
            };
            input.AddField("Report Title", InputFieldTypes.Text, "name");
            // Offers only non-singleton types, sorted by name, showing each type's name and
            // submitting its full name.
            input.AddField("Type of Report", "type", string.Empty,
                api.Reports.Types.Values
                .Where(t => !t.IsSingleton())
                .OrderBy(t => t.Name),
                t => t.Name, t => t.FullName);
            return input;
        }
        public static bool ReceiveCreateInput(ArgyleFoxRequest req, out Model data, out string errorMessage)
        {
            // The posted type value must be a full name known to Reports.Types; otherwise no model
            // is produced.
            if (!req.WEBSITE.ReportingAPI().Reports.Types.TryGetValue(req.P("type"), out var type))
            {
                data = null;
                errorMessage = $"could not find that type that you selected [{req.P("type")}]";
                return false;
            }
            data = new Model(type) { Name = req.P("name"), };
            errorMessage = null;
            return true;
        }
    }
}

public abstract class ReportAbstract<T> : Report
{
    public ReportAbstract(DatastoreItem datastoreItem) : base(datastoreItem)
    {
        _Columns = ApplicationExtensions.GetLazy<Column[]>(_ColumnsGetter);
    }

    public abstract class Column
    {
        /// <summary>
        /// Zero-based position set by _ColumnsGetter; cells use Index + 1 because worksheet columns
        /// start at 1.
        /// </summary>
        internal int Index { get; set; }
        public string Label { get; }
        public Column(string label)
        {
            Label = label;
        }

        internal abstract void AddLabelTo(ExcelWorksheet sheet, int row);
        internal abstract void AddTo(ExcelWorksheet sheet, int row, T item);
    }
    
    Lazy<Column[]> _Columns { get; }
    public Column[] Columns => _Columns.Value;
    public abstract Column[] ColumnsGetter();
    /// <summary>
    /// Stamps each column with its array position so subclasses need not set Index themselves.
    /// </summary>
    Column[] _ColumnsGetter() { var r = ColumnsGetter(); for (int i = 0; i < r.Length; i++) { r[i].Index = i; } return r; }
    public sealed override bool Generate(ReportRequest data, Action<double, string> logger, out Excel.File file, out string errorMessage)
    {
        file = new Excel.File();
        var sheet = file.AddSheet(_GetDocumentTitle(data));
        AddHeaderTo(sheet);
        // Values start at row 2, directly under the header row written at row 1.
        if(!AddValues(data, logger, sheet, 2, out errorMessage)) { return false; }
        errorMessage = null;
        return true;
    }
    /// <summary>
    /// i stays 1, so every label lands in row 1 at its own column.
    /// </summary>
    internal void AddHeaderTo(ExcelWorksheet sheet) { int i = 1; foreach (var c in Columns) { c.AddLabelTo(sheet, i); } }
    public abstract bool AddValues(ReportRequest data, Action<double, string> logger, ExcelWorksheet sheet, int row, out string errorMessage);
    internal virtual void AddItem(ExcelWorksheet sheet, int row, T item) { foreach (var c in Columns) { c.AddTo(sheet, row, item); } }
}
public abstract class Report<T> : ReportAbstract<T>
{
    public Report(DatastoreItem datastoreItem) : base(datastoreItem) { }
    public abstract bool GetItems(ReportRequest data, Action<double, string> logger, out T[] items, out string errorMessage);
    public class Column<TValue> : Column
    {
        private static readonly Type[] NumericTypes = new[] { typeof(int), typeof(int?), typeof(double), typeof(double?), typeof(long), typeof(long?), typeof(decimal), typeof(decimal?), typeof(float), typeof(float?) };
        Func<T, TValue> GetValue { get; }
        bool IsDateTime { get; }
        bool IsNumeric { get; }

        public Column(string label, Func<T, TValue> valueGetter) : base(label)
        {
            GetValue = valueGetter;
            // Nullable DateTime counts too; such columns get a date format on the whole column
            // when the header is written.
            IsDateTime = typeof(TValue) == typeof(DateTime) || typeof(TValue) == typeof(DateTime?);
            IsNumeric = NumericTypes.Contains(typeof(TValue));
        }

        internal override void AddLabelTo(ExcelWorksheet sheet, int row)
        {
            if (IsDateTime)
            {
                sheet.Column(Index + 1).SetAsDateTimeFormat();
            }
            sheet.Cells[row, Index + 1].Value = Label;
        }
        internal override void AddTo(ExcelWorksheet sheet, int row, T item)
        {
            sheet.Cells[row, Index + 1].Value = GetValue(item);
        }
    }
    public override bool AddValues(ReportRequest data, Action<double, string> logger, ExcelWorksheet sheet, int row, out string errorMessage)
    {
        // The inner reason is wrapped so callers see which stage failed.
        if (!GetItems(data, logger, out var items, out errorMessage)) { errorMessage = $"could not get items because {errorMessage}"; return false; }
        // row++ is a post-increment, so the first item goes to the row passed in (2 from Generate)
        // and each next item one row lower; pct is passed to the logger as progress.
        items.ForEach(pct => { logger(pct, $"Generating {Name}..."); }, item => { AddItem(sheet, row++, item); }, 1);
        return true;
    }
}
