/*
 * Stores a dynamic report's selections as two strings: a comma-separated list of column keys and a
 * JSON array of filters. MyModel fills both from the submitted form. GetColumns and GetFilters
 * turn them back into column objects and filters for a given T.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.SolriVan;
using Selmelio.Core;

namespace Selmelio.Module.Reporting.Dynamic
{
  public class DynamicReportRequest(DatastoreItem datastoreItem) : ReportRequest(datastoreItem)
  {
    private string[] ColumnsList()
      => Data.Get("columnslist").Split(',');

    private string FiltersJson()
      => Data.Get("filters");

    /// <summary>
    /// Names that match no column are skipped. An empty stored list splits to one blank name, which
    /// matches nothing, so the result is an empty array and Generate rejects it.
    /// </summary>
    public Columns<T>.Column[] GetColumns<T>()
    {
      var columns = new List<Columns<T>.Column>();

      var allColumns = new Columns<T>();
      foreach (var column in ColumnsList())
        if (allColumns.All.TryGetValue(column, out var columnItem))
          columns.Add(columnItem);

      return columns.ToArray();
    }

    public Filters<T>.Filter[] GetFilters<T>()
    {
      // Filter JSON that cannot be parsed yields no filters rather than an error, so the report
      // then keeps every item.
      if (!Filters<T>.GetFilters(FiltersJson(), out var filters, out var errorMessage))
        return [];
      return filters;
    }

    public class MyModel(Report report, ArgyleFoxRequest req) : Model(typeof(DynamicReportRequest), report, req)
    {
      [JsonProperty("columnslist")]
      public string ColumnsList { get; set; }

      [JsonProperty("filters")]
      public string FiltersJson { get; set; }



      internal void SetColumns<T>()
      {
        var fields = new List<string>();
        var allColumns = new Columns<T>();

        foreach (var column in allColumns.All
          .Where(i => CustomData.Get<bool>($"p_{i.Key.ToLower()}"))
          .OrderBy(i => i.Key)
          .ToArray())
          fields.Add(column.Key);

        // Keys were sorted above, so the report's columns appear in name order.
        ColumnsList = fields.Join(",");


        var filters = new List<FilterData>();
        foreach (var column in allColumns.All
          .Where(i => CustomData.Get<bool>($"q_{i.Key.ToLower()}"))
          .OrderBy(i => i.Key)
          .ToArray())
        {
          // The operator arrives as an int from the form. A filter that is switched on but left at
          // None is dropped.
          var op = (Operators)CustomData.Get<int>($"q_{column.Key.ToLower()}_op");
          if (op == Operators.None)
            continue;

          filters.Add(new FilterData()
          {
            Name = column.Key,
            Operator = op,
            Value = CustomData.Get($"q_{column.Key.ToLower()}_va").Trim(),
          });
        }

        FiltersJson = JsonConvert.SerializeObject(filters);
      }
    }
  }
}
