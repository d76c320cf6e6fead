/*
 * Option values for chart settings such as alignment, fonts, interaction, point style, position
 * and chart type.
 */
namespace Selmelio.Module.ChartJs.Model;
public enum Alignments
{
    Start,
    Center,
    End
}
/// <summary>
/// Several of these enums use lowercase member names, while others such as Alignments and Positions
/// are capitalized.
/// </summary>
public enum BorderJoinStyles
{
    round,
    bevel,
    miter
}
public enum FontStyles
{
    Normal,
    Italic,
    Oblique,
    Initial,
    Inherit
}
public enum FontWeights
{
    normal,
    bold
}
public enum InteractionModes
{
    point,
    nearest,
    index,
    dataset,
    x,
    y
}
public enum PointStyles
{
    circle,
    cross,
    crossRot,
    dash,
    line,
    rect,
    rectRounded,
    rectRot,
    star,
    triangle
}
public enum PositionModes
{
    average,
    nearest
}
public enum Positions
{
    Top,
    Right,
    Bottom,
    Left,
    ChartArea
}
public enum TextAlignments
{
    Left,
    Right,
    Center
}
/// <summary>
/// Types lists eight chart kinds, from bar to radar.
/// </summary>
public enum Types
{
    bar,
    pie,
    line,
    bubble,
    scatter,
    doughnut,
    polarArea,
    radar,
}
