/*
 * Orders path and grayscale pairs by their grayscale arrays alone, using one shared ArrayComparer;
 * the path never affects the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selmelio.Module.Images.ComparisonTool
{
    class PathGrayscaleTupleComparer : IComparer<Tuple<string, byte[,]>>
    {
        private static ArrayComparer<byte> _comparer = new ArrayComparer<byte>();
        public int Compare(Tuple<string, byte[,]> x, Tuple<string, byte[,]> y)
        {
            return _comparer.Compare(x.Item2, y.Item2);
        }
    }
}
