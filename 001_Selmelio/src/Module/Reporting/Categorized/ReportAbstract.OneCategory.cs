using Selmelio.Module.Excel;
using Selmelio.OfficeOpenXml;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Reporting.Categorized;

/// <summary>
/// Base for categorized reports: owns the column list and writes the header row before the subclass
/// fills in the values.
/// </summary>
public abstract class ReportAbstract<TCategory, T> : Report
{
    #region Initialization
    private Lazy<Column[]> _Columns { get; }
    public Column[] Columns => _Columns.Value;
    public abstract Column[] ColumnsGetter();
    /// <summary>
    /// Assigns each column its position in the returned array; AddLabelTo and AddTo use that Index
    /// to pick the worksheet column.
    /// </summary>
    private Column[] _ColumnsGetter()
    {
        var columns = ColumnsGetter();
        for( int i = 0; i < columns.Length; i++ ) {
            columns[ i ].Index = i;
        }
        return columns;
    }
    public ReportAbstract( DatastoreItem datastoreItem ) : base( datastoreItem )
    {
        // Columns are built lazily, on first use, so ColumnsGetter is not called while the
        // constructor is still running.
        _Columns = ApplicationExtensions.GetLazy<Column[]>( _ColumnsGetter );
    }
    #endregion

    #region Generation
    public sealed override bool Generate( ReportRequest data, Action<double, string> logger, out Selmelio.Module.Excel.File file, out string errorMessage )
    {
        file = new Selmelio.Module.Excel.File();
        var sheet = file.AddSheet( _GetDocumentTitle( data ) );
        AddHeaderTo( sheet );
        // Values start on row 2 because row 1 holds the column labels.
        if( !AddValues( data, logger, sheet, 2, out errorMessage ) ) {
            return false;
        }
        // Cleared here so a successful run never passes on a message left by AddValues.
        errorMessage = null;
        return true;
    }
    public abstract bool AddValues( ReportRequest data, Action<double, string> logger, ExcelWorksheet sheet, int row, out string errorMessage );
    #endregion

    #region Data Processing
    internal void AddHeaderTo( ExcelWorksheet sheet )
    {
        // Passed as the row number, so every label goes into row 1; col is never incremented.
        int col = 1;
        foreach( Column column in Columns ) {
            column.AddLabelTo( sheet, col );
        }
    }
    internal virtual void AddItem( ExcelWorksheet sheet, int row, TCategory category, T item )
    {
        foreach( Column column in Columns ) {
            column.AddTo( sheet, row, category, item );
        }
    }
    /// <summary>
    /// A Column is a column in the report that displays both label and value.
    /// </summary>
    public abstract class Column
    {
        public Column( string label )
        {
            Label = label;
        }
        /// <summary>
        /// The index of this column in the report
        /// </summary>
        internal int Index { get; set; }
        /// <summary>
        /// The display label of this column in the report
        /// </summary>
        public string Label { get; }
        /// <summary>
        /// Adds the label of this column to an Excel Worksheet 
        /// </summary>
        /// <param name="sheet">The target Excel Worksheet</param>
        /// <param name="row">The current row in the worksheet</param>
        internal abstract void AddLabelTo( ExcelWorksheet sheet, int row );
        /// <summary>
        /// Adds an item to the report
        /// </summary>
        /// <param name="sheet">The target Excel Worksheet</param>
        /// <param name="row">The current row in the worksheet</param>
        /// <param name="category">The Category of the item</param>
        /// <param name="item">The individual item</param>
        internal abstract void AddTo( ExcelWorksheet sheet, int row, TCategory category, T item );
    }
    #endregion
}
