/*
 * Builds a map from member name to a typed column for T by reflection, and each column can write
 * that member's label and value into a worksheet. Public properties come from
 * StringablePublicProperties and static methods from StringableStaticMethods. A member is kept
 * only when its property type or return type matches an entry in one of the two lookup tables, and
 * that entry picks the matching Column<TValue>. Methods are added after properties, so a method
 * with a property's name replaces it in the map. Each constructor call rebuilds the map.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using Selmelio.Core;
using Selmelio.OfficeOpenXml;
using Selmelio.Module.Excel;

namespace Selmelio.Module.Reporting.Dynamic
{
  public class Columns<T>
  {
    public Columns()
    {
      All = AllGetter();
    }

    internal Dictionary<string, Column> All { get; }

    /// <summary>
    /// Keyed by Type.FullName, so a member type must match an entry's full name exactly, and
    /// nullable forms need their own entries. A type with no entry, such as an enum or a nested
    /// object, gets no column.
    /// </summary>
    private static readonly Dictionary<string, Func<PropertyInfo, Column>> PropertyInfoColumnGetters = new()
    {
      { typeof(string).FullName!, p => new Column<string>(p) },
      { typeof(int).FullName!, p => new Column<int>(p) },
      { typeof(int?).FullName!, p => new Column<int?>(p) },
      { typeof(double).FullName!, p => new Column<double>(p) },
      { typeof(double?).FullName!, p => new Column<double?>(p) },
      { typeof(DateTime).FullName!, p => new Column<DateTime>(p) },
      { typeof(DateTime?).FullName!, p => new Column<DateTime?>(p) },
      { typeof(long).FullName!, p => new Column<long>(p) },
      { typeof(long?).FullName!, p => new Column<long?>(p) },
      { typeof(decimal).FullName!, p => new Column<decimal>(p) },
      { typeof(decimal?).FullName!, p => new Column<decimal?>(p) },
      { typeof(bool).FullName!, p => new Column<bool>(p) },
      { typeof(bool?).FullName!, p => new Column<bool?>(p) },
      { typeof(TimeSpan).FullName!, p => new Column<TimeSpan>(p) },
      { typeof(TimeSpan?).FullName!, p => new Column<TimeSpan?>(p) },
    };


    /// <summary>
    /// The same type list, matched against a static method's return type instead of a property
    /// type.
    /// </summary>
    private static readonly Dictionary<string, Func<MethodInfo, Column>> MethodInfoColumnGetters = new()
    {
      { typeof(string).FullName!, p => new Column<string>(p) },
      { typeof(int).FullName!, p => new Column<int>(p) },
      { typeof(int?).FullName!, p => new Column<int?>(p) },
      { typeof(double).FullName!, p => new Column<double>(p) },
      { typeof(double?).FullName!, p => new Column<double?>(p) },
      { typeof(DateTime).FullName!, p => new Column<DateTime>(p) },
      { typeof(DateTime?).FullName!, p => new Column<DateTime?>(p) },
      { typeof(long).FullName!, p => new Column<long>(p) },
      { typeof(long?).FullName!, p => new Column<long?>(p) },
      { typeof(decimal).FullName!, p => new Column<decimal>(p) },
      { typeof(decimal?).FullName!, p => new Column<decimal?>(p) },
      { typeof(bool).FullName!, p => new Column<bool>(p) },
      { typeof(bool?).FullName!, p => new Column<bool?>(p) },
      { typeof(TimeSpan).FullName!, p => new Column<TimeSpan>(p) },
      { typeof(TimeSpan?).FullName!, p => new Column<TimeSpan?>(p) },
    };

    internal class Column<TValue> : Column
    {
      private static readonly Type[] NumericTypes = [typeof(int), typeof(int?), typeof(double), typeof(double?), typeof(long), typeof(long?), typeof(decimal), typeof(decimal?), typeof(float), typeof(float?)];


      public Column(PropertyInfo propertyInfo)
        : base(propertyInfo)
      {
        // The cast matches because this column was chosen by the property's own type. A null
        // string or nullable value becomes an empty cell value.
        GetValue = item => (TValue)propertyInfo.GetValue(item)!;
        IsDateTime = typeof(TValue) == typeof(DateTime) || typeof(TValue) == typeof(DateTime?);
      }

      public Column(MethodInfo methodInfo)
        : base(methodInfo)
      {
        // Invoked with no instance and the item as its single argument.
        GetValue = item => (TValue)methodInfo.Invoke(null, [item])!;
        IsDateTime = typeof(TValue) == typeof(DateTime) || typeof(TValue) == typeof(DateTime?);
      }

      private bool IsDateTime { get; }

      private Func<T, TValue> GetValue { get; }

      /// <summary>
      /// index is the zero-based position in the selected column list, and worksheet columns start
      /// at 1, so index 0 writes to column 1. For date columns the whole sheet column is formatted
      /// first, so the values written beneath the label show as dates.
      /// </summary>
      internal override void AddLabelTo(ExcelWorksheet sheet, int row, int index)
      {
        if (IsDateTime)
          sheet.Column(index + 1).SetAsDateTimeFormat();
        sheet.Cells[row, index + 1].Value = Label;
      }

      /// <summary>
      /// Writes the raw typed value rather than text, so numbers and dates keep their type in the
      /// sheet.
      /// </summary>
      internal override void AddTo(ExcelWorksheet sheet, int row, int index, T item)
        => sheet.Cells[row, index + 1].Value = GetValue(item);
    }



    /// <summary>
    /// Non-generic base, so columns of different value types can share one dictionary or array.
    /// Each constructor sets only one of PropertyInfo and MethodInfo.
    /// </summary>
    public abstract class Column
    {
      internal abstract void AddLabelTo(ExcelWorksheet sheet, int row, int index);
      internal abstract void AddTo(ExcelWorksheet sheet, int row, int index, T item);

      public Column(PropertyInfo propertyInfo)
      {
        PropertyInfo = propertyInfo;
        Label = propertyInfo.Name.ToLabelFromTitleCase();
      }

      public Column(MethodInfo methodInfo)
      {
        MethodInfo = methodInfo;
        Label = methodInfo.Name.ToLabelFromTitleCase();
      }

      internal PropertyInfo? PropertyInfo { get; }
      internal MethodInfo? MethodInfo { get; }
      public string Label { get; }
    }


    /// <summary>
    /// Keys are the exact, case-sensitive member names. DynamicReportRequest matches stored column
    /// names against these keys.
    /// </summary>
    private Dictionary<string, Column> AllGetter()
    {
      var all = new Dictionary<string, Column>();
      foreach (var propertyInfo in typeof(T).StringablePublicProperties().Values)
        if (GetColumn(propertyInfo, out var column))
          all[propertyInfo.Name] = column!;
      foreach (var methodInfo in typeof(T).StringableStaticMethods())
        if (GetColumn(methodInfo, out var column))
          all[methodInfo.Name] = column!;
      return all;
    }

    private bool GetColumn(PropertyInfo propertyInfo, out Column? column)
    {
      // Returns false for an unsupported type instead of throwing, so AllGetter just skips that
      // member.
      if (!PropertyInfoColumnGetters.TryGetValue(propertyInfo.PropertyType.FullName!, out var columnGetter))
      {
        column = null;
        return false;
      }
      column = columnGetter(propertyInfo);
      return true;
    }

    private bool GetColumn(MethodInfo methodInfo, out Column? column)
    {
      if (!MethodInfoColumnGetters.TryGetValue(methodInfo.ReturnType.FullName!, out var columnGetter))
      {
        column = null;
        return false;
      }
      column = columnGetter(methodInfo);
      return true;
    }
  }
}
