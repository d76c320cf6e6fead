using System.Data;

namespace Selmelio.Core
{
    public static class DataRowExtensions
    {
        /// <summary>
        /// The value of the column as T; the default of T when the row has no such column or the
        /// value is null.
        /// </summary>
        public static T Get<T>(this DataRow row, string column)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(column) || row.IsNull(column))
            {
                return default;
            }
            return Converters.To<T>(Converters.ToString(row[column]));
        }
    } // DataRowExtensions
} // Selmelio.Core
