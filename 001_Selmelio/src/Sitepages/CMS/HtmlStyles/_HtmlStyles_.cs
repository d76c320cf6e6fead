/*
 * Enums for display mode and for horizontal and vertical alignment. The first member of each has
 * value zero and is its default.
 */
namespace Selmelio.Sitepages.CMS.HtmlStyles
{
    public enum Display
    {
        Block,
        InlineBlock,
        Inline,
        Flex
    }

    public enum HorizontalAlignments
    {
        Center,
        Left,
        Right
    }

    public enum VerticalAlignments
    {
        Center,
        Top,
        Bottom
    }
}
