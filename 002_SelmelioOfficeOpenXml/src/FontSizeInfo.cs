namespace Selmelio.OfficeOpenXml
{
    /// <summary>
    /// Height and width of one font at one point size, the value of FontSize.FontHeights.
    /// </summary>
    public class FontSizeInfo
    {
        public FontSizeInfo(float height, float width)
        {
            Height = height;
            Width = width;
        }

        public float Height { get; set; }
        public float Width { get; set; }
    }
}
