/*
 * Keeps one shared, initially empty static table mapping string keys, then float sizes, to
 * FontSizeInfo.
 */
namespace Selmelio.OfficeOpenXml
{
    public static partial class FontSize
    {
        public static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<float, FontSizeInfo>> FontHeights = [];
    }
}
