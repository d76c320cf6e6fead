/*
 * UI display mode and colour theme choices.
 */
namespace Selmelio.Module.SolriVan;

public enum UIMode
{
    Default,
    Maximized
}

public enum UIThemes
{
    Default,
    Light,
    Dark,
    ClassicBlue
}
