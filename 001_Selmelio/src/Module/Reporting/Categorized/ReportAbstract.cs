/*
 * Builds a one-sheet Excel report from three column sets supplied by a subclass: detail columns,
 * primary summary columns and secondary summary columns. Each set is fetched through a lazy
 * wrapper that also numbers the columns by their array position. Generate creates the workbook and
 * a sheet named from the request, writes the detail column labels into row 1, and hands the sheet
 * to the subclass's AddValues starting at row 2. AddPrimarySummaryItem, AddSecondarySummaryItem
 * and AddItem each fill one row by letting every column in the matching set write its own cell,
 * while AddValues decides which kind of row goes where.
 */
using Selmelio.Module.Excel;
using Selmelio.OfficeOpenXml;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using System.IO;
using System;

namespace Selmelio.Module.Reporting.Categorized
{

  public abstract class ReportAbstract<TPrimary, TSecondary, T> : Reporting.Report
  {
    public abstract Column[] ColumnsGetter();
    public abstract PrimarySummaryColumn[] PrimarySummaryColumnsGetter();
    public abstract SecondarySummaryColumn[] SecondarySummaryColumnsGetter();

    /// <summary>
    /// Fills the data rows from the given row onward. Returning false makes Generate return false
    /// with the error message set here.
    /// </summary>
    public abstract bool AddValues(ReportRequest data, Action<double, string>? logger, ExcelWorksheet sheet, int row, out string? errorMessage);

    public ReportAbstract(DatastoreItem datastoreItem)
      : base(datastoreItem)
    {
      // The getters are wrapped in Lazy rather than called here, so each array is produced once
      // and the same array is reused on later reads of the public properties.
      _PrimarySummaryColumns = ApplicationExtensions.GetLazy<PrimarySummaryColumn[]>(_PrimarySummaryColumnsGetter);
      _SecondarySummaryColumns = ApplicationExtensions.GetLazy<SecondarySummaryColumn[]>(_SecondarySummaryColumnsGetter);
      _Columns = ApplicationExtensions.GetLazy<Column[]>(_ColumnsGetter);
    }

    private Lazy<Column[]> _Columns { get; }
    public Column[] Columns { get => _Columns.Value; }
    /// <summary>
    /// Stamps each column with its array position, so the third column gets Index 2. The subclass's
    /// array is changed in place and then reused for every later read of Columns.
    /// </summary>
    private Column[] _ColumnsGetter()
    {
      var columns = ColumnsGetter();
      for (var i = 0; i < columns.Length; i++)
        columns[i].Index = i;
      return columns;
    }

    private Lazy<PrimarySummaryColumn[]> _PrimarySummaryColumns { get; }
    public PrimarySummaryColumn[] PrimarySummaryColumns { get => _PrimarySummaryColumns.Value; }
    private PrimarySummaryColumn[] _PrimarySummaryColumnsGetter()
    {
      var columns = PrimarySummaryColumnsGetter();
      for (var i = 0; i < columns.Length; i++)
        columns[i].Index = i;
      return columns;
    }

    private Lazy<SecondarySummaryColumn[]> _SecondarySummaryColumns { get; }
    public SecondarySummaryColumn[] SecondarySummaryColumns { get => _SecondarySummaryColumns.Value; }
    private SecondarySummaryColumn[] _SecondarySummaryColumnsGetter()
    {
      var columns = SecondarySummaryColumnsGetter();
      for (var i = 0; i < columns.Length; i++)
        columns[i].Index = i;
      return columns;
    }

    /// <summary>
    /// Sealed so every categorized report keeps the same layout, with labels in row 1 and data from
    /// row 2. If AddValues fails, file still holds the partly filled workbook.
    /// </summary>
    public sealed override bool Generate(ReportRequest data, Action<double, string>? logger, out Excel.File? file, out string? errorMessage)
    {
      file = new Excel.File();
      var sheet = file.AddSheet(_GetDocumentTitle(data));

      AddHeaderTo(sheet);
      if (!AddValues(data, logger, sheet, 2, out errorMessage))
        return false;

      // Any message AddValues set on success is discarded.
      errorMessage = null;
      return true;
    }

    internal void AddHeaderTo(ExcelWorksheet sheet)
    {
      var row = 1; // HEADER text starts at row 1 ... always
      foreach (var column in Columns)
        column.AddLabelTo(sheet, row);
    }

    /// <summary>
    /// Virtual, so a subclass can replace or extend how a summary row is written.
    /// </summary>
    internal virtual void AddPrimarySummaryItem(ExcelWorksheet sheet, int row, TPrimary primaryCategory)
    {
      foreach (var column in PrimarySummaryColumns)
        column.AddTo(sheet, row, primaryCategory);
    }

    internal virtual void AddSecondarySummaryItem(ExcelWorksheet sheet, int row, TPrimary primaryCategory, TSecondary secondaryCategory)
    {
      foreach (var column in SecondarySummaryColumns)
        column.AddTo(sheet, row, primaryCategory, secondaryCategory);
    }

    internal virtual void AddItem(ExcelWorksheet sheet, int row, TPrimary primaryCategory, TSecondary secondaryCategory, T item)
    {
      foreach (var column in Columns)
        column.AddTo(sheet, row, primaryCategory, secondaryCategory, item);
    }

    /// <summary>
    /// A detail column has a fixed label, writes its own header cell, and writes one item's value
    /// with both categories available. The report sets its Index, not the column itself.
    /// </summary>
    public abstract class Column(string label)
    {
      internal int Index { get; set; }

      public string Label { get; } = label;

      internal abstract void AddLabelTo(ExcelWorksheet sheet, int row);
      internal abstract void AddTo(ExcelWorksheet sheet, int row, TPrimary primaryCategory, TSecondary secondaryCategory, T item);

    }

    public abstract class PrimarySummaryColumn()
    {
      internal int Index { get; set; }

      /// <summary>
      /// Receives only the primary category, because a primary summary row has no secondary
      /// category or item.
      /// </summary>
      internal abstract void AddTo(ExcelWorksheet sheet, int row, TPrimary primaryCategory);
    }

    public abstract class SecondarySummaryColumn()
    {
      internal int Index { get; set; }

      internal abstract void AddTo(ExcelWorksheet sheet, int row, TPrimary primaryCategory, TSecondary secondaryCategory);
    }

  }
}
