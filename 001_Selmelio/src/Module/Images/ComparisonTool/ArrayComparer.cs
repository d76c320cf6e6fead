using System;
using System.Collections.Generic;

namespace Selmelio.Module.Images.ComparisonTool
{
    /// <summary>
    /// Orders two-dimensional arrays by their values, row by row: the first value that differs
    /// decides, and of two arrays equal as far as both go, the smaller one comes first. A null
    /// array comes before any other.
    /// </summary>
    public class ArrayComparer<T> : IComparer<T[,]> where T : IComparable<T>
    {
        public int Compare(T[,] x, T[,] y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            var rows = Math.Min(x.GetLength(0), y.GetLength(0));
            var columns = Math.Min(x.GetLength(1), y.GetLength(1));
            for (var i = 0; i < rows; i++)
            {
                for (var j = 0; j < columns; j++)
                {
                    var result = x[i, j].CompareTo(y[i, j]);
                    if (result != 0) return result;
                }
            }
            return x.Length.CompareTo(y.Length);
        }
    } // ArrayComparer
}
