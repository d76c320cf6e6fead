/*
 * Builds an Excel report grouped by two levels of categories. AddValues asks the subclass for
 * primary categories, then for the secondary categories of each one, then for the items of each
 * pair. Every primary and secondary category gets a shaded summary row written by the summary
 * columns, items are written by Column instances, and the rows below each summary are folded into
 * collapsed outline groups. Each column turns a category or item into a cell value through the
 * getter passed to its constructor and writes it at its zero-based Index plus one, since Excel
 * columns start at 1.
 */
using Selmelio.Module.Excel;
using Selmelio.OfficeOpenXml;
using Selmelio.OfficeOpenXml.Style;
using Selmelio.Sitepages.CMS;
using System.Drawing;

namespace Selmelio.Module.Reporting.Categorized;

public abstract class Report<TPrimary, TSecondary, T> :
    ReportAbstract<TPrimary, TSecondary, T>
{
    /// <summary>
    /// Only a failure here stops the report; a failure from GetSecondaryCategories or GetItems just
    /// leaves that branch without rows, and its error message is not reported.
    /// </summary>
    public abstract bool GetPrimaryCategories( ReportRequest data, Action<double, string> logger, out TPrimary[] categories, out string errorMessage );
    public abstract bool GetSecondaryCategories( ReportRequest data, TPrimary primaryCategory, out TSecondary[] items, out string errorMessage );
    public abstract bool GetItems( ReportRequest data, TPrimary primaryCategory, TSecondary category, out T[] items, out string errorMessage );

    public Report( DatastoreItem datastoreItem ):
        base( datastoreItem )
    {
    }

    /// <summary>
    /// Writes one cell of a primary category's summary row, shaded #E0E0E0, which is darker than
    /// the secondary rows.
    /// </summary>
    public class PrimarySummaryColumn<TValue> : PrimarySummaryColumn
    {
        private Func<TPrimary, TValue> GetValue { get; }
        private bool IsDateTime { get; }
        public PrimarySummaryColumn( Func<TPrimary, TValue> valueGetter )
        {
            GetValue = valueGetter;
            IsDateTime = typeof( TValue ) == typeof( DateTime )
                || typeof( TValue ) == typeof( DateTime? );
        }
        internal override void AddTo( ExcelWorksheet sheet, int row, TPrimary primaryCategory )
        {
            // DateTime values get a date format on this cell only, applied before the value is
            // written, so Excel shows a date rather than a serial number.
            if( IsDateTime ) sheet.Cells[ row, Index + 1 ].SetAsDateTimeFormat();
            sheet.Cells[ row, Index + 1 ].Value = GetValue( primaryCategory );
            // The solid fill pattern is set before the colour so the background colour has a
            // pattern to apply to.
            sheet.Cells[ row, Index + 1 ].Style.Fill.PatternType = ExcelFillStyle.Solid;
            sheet.Cells[ row, Index + 1 ].Style.Fill.BackgroundColor.SetColor( GetColorFrom( "#E0E0E0" ) );
        }
    }
    /// <summary>
    /// Works like the primary summary column but receives both categories and uses the lighter
    /// #F0F0F0 shade.
    /// </summary>
    public class SecondarySummaryColumn<TValue> : SecondarySummaryColumn
    {
        private Func<TPrimary, TSecondary, TValue> GetValue { get; }
        private bool IsDateTime { get; }
        public SecondarySummaryColumn( Func<TPrimary, TSecondary, TValue> valueGetter )
        {
            GetValue = valueGetter;
            IsDateTime = typeof( TValue ) == typeof( DateTime )
                || typeof( TValue ) == typeof( DateTime? );
        }
        internal override void AddTo( ExcelWorksheet sheet, int row, TPrimary primaryCategory, TSecondary secondaryCategory )
        {
            if( IsDateTime ) sheet.Cells[ row, Index + 1 ].SetAsDateTimeFormat();
            sheet.Cells[ row, Index + 1 ].Value = GetValue( primaryCategory, secondaryCategory );
            sheet.Cells[ row, Index + 1 ].Style.Fill.PatternType = ExcelFillStyle.Solid;
            sheet.Cells[ row, Index + 1 ].Style.Fill.BackgroundColor.SetColor( GetColorFrom( "#F0F0F0" ) );
        }
    }

    public class Column<TValue> : Column
    {
        private Func<TPrimary, TSecondary, T, TValue> GetValue { get; }
        private bool IsDateTime { get; }
        private bool IsNumeric { get; }
        private static readonly Type[] NumericTypes = new Type[]
        {
            typeof(int), typeof(int?),
            typeof(double), typeof(double?),
            typeof(long), typeof(long?),
            typeof(decimal), typeof(decimal?),
            typeof(float), typeof(float?)
        };
        public Column( string label, Func<TPrimary, TSecondary, T, TValue> valueGetter )
            : base( label )
        {
            GetValue = valueGetter;
            IsDateTime = typeof( TValue ) == typeof( DateTime )
                || typeof( TValue ) == typeof( DateTime? );
            IsNumeric = NumericTypes.Contains( typeof( TValue ) );
        }
        internal override void AddLabelTo( ExcelWorksheet sheet, int row )
        {
            // For date columns the format is applied to the whole sheet column when the label is
            // written, so item cells written later by AddTo also show as dates.
            if( IsDateTime ) sheet.Column( Index + 1 ).SetAsDateTimeFormat();
            sheet.Cells[ row, Index + 1 ].Value = Label;
        }
        internal override void AddTo( ExcelWorksheet sheet, int row, TPrimary primaryCategory, TSecondary secondaryCategory, T item )
        {
            sheet.Cells[ row, Index + 1 ].Value = GetValue( primaryCategory, secondaryCategory, item );
        }
    }

    public override bool AddValues( ReportRequest data, Action<double, string> logger, ExcelWorksheet sheet, int row, out string errorMessage )
    {
        if( !GetPrimaryCategories( data, logger, out var primaryCategories, out errorMessage ) ) {
            errorMessage = "could not get primary categories because " + errorMessage;
            return false;
        }
        // Places outline summary rows above their detail rows, matching this layout where each
        // summary row comes before its group.
        sheet.OutLineSummaryBelow = false;
        foreach( var primaryCategory in primaryCategories ) {
            AddPrimarySummaryItem( sheet, row, primaryCategory );
            row++;
            int count = 0;
            // startRow marks the first row after the primary summary; every row from here to the
            // next primary becomes part of its level-1 group.
            int startRow = row;
            if( GetSecondaryCategories( data, primaryCategory, out var secondaryCategories, out errorMessage ) ) {
                foreach( var secondaryCategory in secondaryCategories ) {
                    AddSecondarySummaryItem( sheet, row, primaryCategory, secondaryCategory );
                    row++;
                    int startRow2 = row;
                    if( GetItems( data, primaryCategory, secondaryCategory, out var items, out _ ) ) {
                        foreach( var item in items ) {
                            AddItem( sheet, row, primaryCategory, secondaryCategory, item );
                            row++;
                            count++;
                        }
                    }
                    // Trace with row starting at 2: the primary summary goes on row 2 and the
                    // summary for secondary S1 on row 3. S1's two items go on rows 4 and 5 and get
                    // level 2, and the next increment leaves row 6 blank. S2 has no items, so its
                    // summary goes on row 7 and row 8 is left blank. Rows 3 to 8 then get level 1,
                    // except rows 4 and 5, which keep level 2, and the next primary starts on row
                    // 9.
                    if( row > startRow2 ) {
                        for( int rowToGroup = startRow2; rowToGroup < row; rowToGroup++ ) {
                            sheet.Row( rowToGroup ).OutlineLevel = 2;
                            sheet.Row( rowToGroup ).Collapsed = true;
                        }
                    }
                    // Leaves an empty spacer row after every secondary block, including blocks
                    // with no items.
                    row++;
                }
            }
            if( row > startRow ) {
                for( int rowToGroup = startRow; rowToGroup < row; rowToGroup++ ) {
                    // This check keeps item rows at level 2 instead of lowering them to 1, so only
                    // the secondary summaries and spacer rows take level 1.
                    if( sheet.Row( rowToGroup ).OutlineLevel < 1 ) sheet.Row( rowToGroup ).OutlineLevel = 1;
                    sheet.Row( rowToGroup ).Collapsed = true;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Accepts hex with or without a leading '#', so "E0E0E0" becomes "#E0E0E0" before
    /// ColorTranslator.FromHtml parses it.
    /// </summary>
    private static System.Drawing.Color GetColorFrom( string hex )
    {
        if( !hex.StartsWith( "#" ) ) hex = "#" + hex;
        return System.Drawing.ColorTranslator.FromHtml( hex.ToUpper() );
    }
}
