/*
 * Column widths from 1 to 12, each value equal to its number; Default is 0.
 */
namespace Selmelio.Module.SolriVan.FieldTypes
{
    public enum ColumnSizes
    {
        Default = 0,
        _01 = 1,
        _02 = 2,
        _03 = 3,
        _04 = 4,
        _05 = 5,
        _06 = 6,
        _07 = 7,
        _08 = 8,
        _09 = 9,
        _10 = 10,
        _11 = 11,
        _12 = 12
    }


}
