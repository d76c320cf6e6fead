/*
 * Page-publishing option values: layout breakpoints, Open Graph types and genders, and publishing
 * modes.
 */
namespace Selmelio.Module.Pages3;

public enum BreakPointTypes
{
    /// <summary>
    /// ExtraSmall is 4, after UltraWide's 3, so numeric order does not follow size.
    /// </summary>
    Small = 0,
    Medium,
    Large,
    UltraWide,
    ExtraSmall
}
public enum OpenGraphTypes
{
    website,
    book,
    profile,
    article = 3,
    music__song,
    music__album,
    music__playlist,
    music__radio_station,
    video__movie,
    video__episode,
    video__tv_show,
    video__other
}



public enum OpenGraphGenders
{
    none,
    male,
    female
}

public enum PublishingModes
{
    Optimized,
    Thorough,
}
