using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System;
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.Reporting.Dynamic
{
  /// <summary>
  /// The filters of a dynamic report over T, read from the JSON list of FilterData kept with the
  /// request. Each tests one column of T (a property, or a static method taking the item).
  /// </summary>
  public static class Filters<T>
  {
    /// <summary>
    /// Empty JSON gives no filters. Filters on members T has no column for, or with the operator
    /// None, are left out.
    /// </summary>
    public static bool GetFilters(string json, out Filter[] filters, out string errorMessage)
    {
      if (json.IsEmpty())
      {
        filters = [];
        errorMessage = null;
        return true;
      }

      FilterData[] data;
      try
      {
        data = JsonConvert.DeserializeObject<FilterData[]>(json) ?? [];
      }
      catch (Exception ex)
      {
        filters = null;
        errorMessage = $"could not read the filters because {ex.Message}";
        return false;
      }

      var columns = new Columns<T>();
      var list = new List<Filter>();
      foreach (var item in data)
      {
        if (item == null || item.Operator == Operators.None || item.Name.IsEmpty()) continue;
        if (!columns.All.TryGetValue(item.Name, out var column)) continue;
        list.Add(new Filter(item, column));
      }
      filters = list.ToArray();
      errorMessage = null;
      return true;
    }

    /// <summary>
    /// One test of a column's value against the value typed. Numbers, dates, times of day and
    /// yes/no values are compared as such when the typed value reads as one; anything else is
    /// compared as text, ignoring case. An empty value equals only an empty text or a missing
    /// value and is neither greater nor less than anything.
    /// </summary>
    public class Filter
    {
      internal Filter(FilterData data, Columns<T>.Column column)
      {
        Data = data;
        Column = column;
      }

      public FilterData Data { get; }
      private Columns<T>.Column Column { get; }

      public bool IsValid(T item)
      {
        var value = GetValue(item);
        switch (Data.Operator)
        {
          case Operators.None:
            return true;
          case Operators.Equals:
            return Compare(value, out var equal) ? equal == 0 : false;
          case Operators.Contains:
            return ToText(value).Contains(Data.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
          case Operators.GreaterThan:
            return Compare(value, out var gt) && gt > 0;
          case Operators.LessThan:
            return Compare(value, out var lt) && lt < 0;
          case Operators.GreaterThanOrEquals:
            return Compare(value, out var ge) && ge >= 0;
          case Operators.LessThanOrEquals:
            return Compare(value, out var le) && le <= 0;
        }
        return true;
      }

      private object GetValue(T item)
      {
        if (item == null) return null;
        if (Column.PropertyInfo != null) return Column.PropertyInfo.GetValue(item);
        if (Column.MethodInfo != null) return Column.MethodInfo.Invoke(null, [item]);
        return null;
      }

      /// <summary>
      /// The order of the item's value against the typed value: below 0 when less, 0 when equal,
      /// above 0 when greater; false when they cannot be ordered.
      /// </summary>
      private bool Compare(object value, out int order)
      {
        var typed = (Data.Value ?? string.Empty).Trim();
        order = 0;
        if (value == null)
        {
          if (typed.Length != 0) return false;
          order = 0;
          return Data.Operator == Operators.Equals;
        }
        if (typed.Length == 0)
        {
          if (value is string s && s.Length == 0) { order = 0; return true; }
          return false;
        }

        switch (value)
        {
          case int or long or double or decimal:
            if (!double.TryParse(typed, NumberStyles.Any, CultureInfo.InvariantCulture, out var number)) break;
            order = Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(number);
            return true;
          case DateTime date:
            if (!DateTime.TryParse(typed, CultureInfo.InvariantCulture, DateTimeStyles.None, out var when)) break;
            // A typed date without a time compares with the day of the value.
            order = (when.TimeOfDay == TimeSpan.Zero ? date.Date : date).CompareTo(when);
            return true;
          case TimeSpan span:
            if (!TimeSpan.TryParse(typed, CultureInfo.InvariantCulture, out var length)) break;
            order = span.CompareTo(length);
            return true;
          case bool flag:
            if (!TryReadBool(typed, out var expected)) break;
            order = flag.CompareTo(expected);
            return true;
        }
        order = string.Compare(ToText(value), typed, StringComparison.OrdinalIgnoreCase);
        return true;
      }

      private static bool TryReadBool(string text, out bool value)
      {
        switch (text.ToLowerInvariant())
        {
          case "1": case "true": case "yes": case "y": case "on":
            value = true; return true;
          case "0": case "false": case "no": case "n": case "off":
            value = false; return true;
        }
        value = false;
        return false;
      }

      private static string ToText(object value)
      {
        return value switch
        {
          null => string.Empty,
          DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
          IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
          _ => value.ToString() ?? string.Empty,
        };
      }
    }
  }
}
