using Selmelio.Core;
using Selmelio.Module.Excel;
using Selmelio.OfficeOpenXml;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting.Categorized;

/// <summary>
/// Flat report: one row per item, walking the categories in order with no summary rows or grouping.
/// </summary>
public abstract class Report<TCategory, T> : ReportAbstract<TCategory, T>
{
    #region Initialization
    public Report( DatastoreItem datastoreItem ) : base( datastoreItem )
    {
    }
    #endregion

    #region Data Gathering
    /// <summary>
    /// Grabs the categories to be displayed in the report
    /// </summary>
    /// <param name="data">Report data that may be useful</param>
    /// <param name="logger">Where to log the progress</param>
    /// <param name="categories">The categories that were grabbed</param>
    /// <param name="errorMessage">An error message, returned only if false is returned</param>
    /// <returns>True upon success</returns>
    public abstract bool GetCategories( ReportRequest data, Action<double, string> logger, out TCategory[] categories, out string errorMessage );
    /// <summary>
    /// Grabs the items that will be displayed in the report, given a category
    /// </summary>
    /// <param name="category">The category to grab items from</param>
    /// <param name="items">The items that were grabbed</param>
    /// <param name="errorMessage">An error message, returned only if false is returned</param>
    /// <returns>True upon success</returns>
    public abstract bool GetItems( TCategory category, out T[] items, out string errorMessage );
    #endregion

    #region Data Processing
    public override bool AddValues( ReportRequest data, Action<double, string> logger, ExcelWorksheet sheet, int row, out string errorMessage )
    {
        if( !GetCategories( data, logger, out var categories, out errorMessage ) ) {
            errorMessage = "could not get categories because " + errorMessage;
            return false;
        }
        foreach( var category in categories ) {
            // A category whose items cannot be fetched is skipped silently; its error message is
            // dropped.
            if( GetItems( category, out var items, out _ ) ) {
                // Reports progress through logger as each item is written; the final 1d argument
                // is passed through to ForEach unchanged.
                items.ForEach( pct => logger( pct, "Generating " + Name + "..." ), item => {
                    AddItem( sheet, row, category, item );
                    row++;
                }, 1d );
            }
        }
        return true;
    }
    /// <summary>
    /// A Column is a column in the report that displays both label and value. This report is infinite rows by n columns
    /// </summary>
    /// <typeparam name="TValue">The type of the value to display</typeparam>
    public class Column<TValue> : Column
    {
        /// <summary>
        /// A function that will get the value this column will display given one item
        /// </summary>
        private Func<TCategory, T, TValue> GetValue { get; }
        /// <summary>
        /// True if this column is for a DateTime value
        /// </summary>
        private bool IsDateTime { get; }
        /// <summary>
        /// True if this column is for a numeric value
        /// </summary>
        private bool IsNumeric { get; }
        private static readonly Type[] NumericTypes = new Type[]
        {
            typeof(int), typeof(int?),
            typeof(double), typeof(double?),
            typeof(long), typeof(long?),
            typeof(decimal), typeof(decimal?),
            typeof(float), typeof(float?)
        };
        public Column( string label, Func<TCategory, T, TValue> valueGetter )
            : base( label )
        {
            GetValue = valueGetter;
            IsDateTime = typeof( TValue ) == typeof( DateTime )
                || typeof( TValue ) == typeof( DateTime? );
            IsNumeric = NumericTypes.Contains( typeof( TValue ) );
        }
        internal override void AddLabelTo( ExcelWorksheet sheet, int row )
        {
            if( IsDateTime ) sheet.Column( Index + 1 ).SetAsDateTimeFormat();
            sheet.Cells[ row, Index + 1 ].Value = Label;
        }
        internal override void AddTo( ExcelWorksheet sheet, int row, TCategory category, T item )
        {
            sheet.Cells[ row, Index + 1 ].Value = GetValue( category, item );
        }
    }
    #endregion
}
