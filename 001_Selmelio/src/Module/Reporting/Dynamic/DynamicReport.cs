/*
 * Builds a spreadsheet of T items from columns and filters a user picks on a form. AddTo adds two
 * tabs to the form: one toggle per column, plus a toggle, an operator and a value for each filter.
 * ReceiveInput turns the submitted form into a request. Generate reads the chosen columns and
 * filters back, gets items from the subclass through GetItems, and writes a header and one row per
 * item that passes every filter. Field names come from the lower-cased column key with a p_ or q_
 * prefix, and DynamicReportRequest.MyModel reads them back under the same names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Selmelio.OfficeOpenXml;
using Selmelio.Core;
using Selmelio.Module.Excel;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Do;
using Selmelio.Module.Do.Fields;
using Selmelio.Module.SolriVan;
using Newtonsoft.Json;

namespace Selmelio.Module.Reporting.Dynamic
{

  public abstract class DynamicReport<T>(DatastoreItem datastoreItem) : Reporting.Report(datastoreItem)
  {
    public abstract bool GetItems(DynamicReportData reportData, Action<double, string>? logger, out T[] items, out string errorMessage);

    /// <summary>
    /// The request type and an empty column selection are checked before any workbook exists, so
    /// both failures leave file null. If GetItems fails, file still holds a workbook with only the
    /// header.
    /// </summary>
    public sealed override bool Generate(ReportRequest reportRequest, Action<double, string>? logger, out Excel.File? file, out string errorMessage)
    {
      if (reportRequest is not DynamicReportRequest dynamicReportRequest)
      {
        file = null;
        errorMessage = "invalid report request type";
        return false;
      }

      var reportData = new DynamicReportData(dynamicReportRequest);
      if (reportData.Columns.Length == 0)
      {
        file = null;
        errorMessage = $"no columns selected";
        return false;
      }

      file = new Excel.File();
      var sheet = file.AddSheet(_GetDocumentTitle(dynamicReportRequest));

      AddHeader(reportData.Columns, sheet);

      if (!GetItems(reportData, logger, out var items, out errorMessage))
      {
        errorMessage = $"could not get items because {errorMessage}";
        return false;
      }

      // Data starts under the header, and the row advances only for kept items, so filtered-out
      // items leave no gap. If items A, B and C arrive and B fails a filter, A goes to row 2 and C
      // to row 3.
      var row = 2;
      foreach (var item in items)
      {
        if (!reportData.IsValid(item))
          continue;

        AddItem(reportData.Columns, sheet, row, item);
        row++;
      }
      errorMessage = null!;
      return true;
    }

    private void AddHeader(Columns<T>.Column[] columns, ExcelWorksheet sheet)
    {
      var row = 1;
      // Position i in the selected array picks the sheet column, so column order follows the
      // stored column list.
      for (var i = 0; i < columns.Length; i++)
        columns[i].AddLabelTo(sheet, row, i);
    }

    private void AddItem(Columns<T>.Column[] columns, ExcelWorksheet sheet, int row, T item)
    {
      for (var i = 0; i < columns.Length; i++)
        columns[i].AddTo(sheet, row, i, item);
    }

    public override void AddTo(Input input)
    {
      var selectColumnsTab = new Input()
      {
        NumberOfColumns = 3,
        Title = "Select Columns",
        Fields = []
      };
      var queryTab = new Input()
      {
        NumberOfColumns = 3,
        Title = "Query",
        Fields = []
      };
      input.Tabs.Add(selectColumnsTab);
      input.Tabs.Add(queryTab);

      var columns = new Columns<T>();

      // Keys are sorted, so the form lists columns in name order.
      foreach (var columnKey in columns.All.Keys.OrderBy(i => i))
      {
        selectColumnsTab.Fields.AddRange(
          [
            new Do.Fields.ToggleField($"p_{columnKey.ToLower()}", columnKey.ToLabelFromTitleCase(), false),
          ]);
        queryTab.Fields.AddRange(
          [
          new Do.Fields.ToggleField($"q_{columnKey.ToLower()}", columnKey.ToLabelFromTitleCase(), false),
          new EnumField<Operators>($"q_{columnKey.ToLower()}_op", "Operator").NotRequired(),
          new Do.Fields.TextField($"q_{columnKey.ToLower()}_va", "Value").NotRequired(),
          ]);
      }
    }

    /// <summary>
    /// Always returns true. The form's toggles are converted into the stored column list and filter
    /// JSON before the request is created.
    /// </summary>
    public override bool ReceiveInput(ArgyleFoxRequest req, out ReportRequest? reportRequest, out string errorMessage)
    {
      var data = new DynamicReportRequest.MyModel(this, req);
      data.SetColumns<T>();
      Logger.Important($"Columns set to: { data.ColumnsList}");
      reportRequest = Requests.Create(data);
      errorMessage = null!;
      return true;
    }

    public class DynamicReportData
    {
      internal DynamicReportData(DynamicReportRequest reportData)
      {
        Columns = reportData.GetColumns<T>();
        Filters = reportData.GetFilters<T>();
      }


      public Columns<T>.Column[] Columns { get; set; }
      public Filters<T>.Filter[] Filters { get; set; }


      /// <summary>
      /// An item passes only if every filter accepts it, and an empty filter list passes every
      /// item.
      /// </summary>
      public bool IsValid(T item)
      {
        if (Filters.Length == 0)
          return true;

        if (Filters.Any(i => !i.IsValid(item)))
          return false;

        return true;
      }
    }
  }
}
