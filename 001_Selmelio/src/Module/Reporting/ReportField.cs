/*
 * Defines a datastore field whose values are searched from the reporting API's report collection,
 * plus a helper that builds a matching field model.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting
{
    [FieldType("Report", "Report")]
    public class ReportField : OfItemsSearchField<Report>
    {
        public const string TYPE = "Report";

        /// <summary>
        /// Expression-bodied, so the reporting API is fetched again on each access.
        /// </summary>
        private API API => WEBSITE.ReportingAPI();

        public ReportField(DatastoreItem item, DatastoreField field) : base(item, field)
        { }

        public override OfItems<Report> MasterGetter() => API.Reports;

        /// <summary>
        /// Sets Type to TYPE, the same string given in the attribute above.
        /// </summary>
        public static DatastoreField.Model ToModel( string name, string label = "Report", string description = null) => 
            new() { Name = name, Label = label, Type = TYPE, Description = description };
    }
}
