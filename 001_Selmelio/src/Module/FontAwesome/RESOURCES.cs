/*
 * Holds site paths to the Font Awesome module's files. These are a map and an icon list at the
 * root, an older font and CSS set in the css and fonts folders, and a v6 set of fonts, metadata
 * and SCSS sources. Every path starts with the same module folder, so moving the module means
 * changing each constant.
 */
using Selmelio.Core;

namespace Selmelio.Module.FontAwesome;

public static class RESOURCES
{
    /// <summary>
    /// The root icons.json and the v6 metadata icons.json are separate files.
    /// </summary>
    public const string icons_json = "/functions/modules/fontawesome/icons.json";
    public const string map_json = "/functions/modules/fontawesome/map.json";
    /// <summary>
    /// The older set has one stylesheet plus the same webfont in eot, svg, ttf, woff and woff2
    /// formats, and an otf file.
    /// </summary>
    public const string Css_font_awesome_css = "/functions/modules/fontawesome/css/font-awesome.css";
    public const string Fonts_fontawesome_webfont_eot = "/functions/modules/fontawesome/fonts/fontawesome-webfont.eot";
    public const string Fonts_fontawesome_webfont_svg = "/functions/modules/fontawesome/fonts/fontawesome-webfont.svg";
    public const string Fonts_fontawesome_webfont_ttf = "/functions/modules/fontawesome/fonts/fontawesome-webfont.ttf";
    public const string Fonts_fontawesome_webfont_woff = "/functions/modules/fontawesome/fonts/fontawesome-webfont.woff";
    public const string Fonts_fontawesome_webfont_woff2 = "/functions/modules/fontawesome/fonts/fontawesome-webfont.woff2";
    /// <summary>
    /// The constant name capitalizes FontAwesome, while the path itself is lowercase
    /// fontawesome.otf.
    /// </summary>
    public const string Fonts_FontAwesome_otf = "/functions/modules/fontawesome/fonts/fontawesome.otf";
    /// <summary>
    /// The v6 fonts come in four families (brands, regular, solid and v4 compatibility), each in
    /// ttf and woff2 only.
    /// </summary>
    public const string v6_fonts_fa_brands_400_ttf = "/functions/modules/fontawesome/v6/fonts/fa-brands-400.ttf";
    public const string v6_fonts_fa_brands_400_woff2 = "/functions/modules/fontawesome/v6/fonts/fa-brands-400.woff2";
    public const string v6_fonts_fa_regular_400_ttf = "/functions/modules/fontawesome/v6/fonts/fa-regular-400.ttf";
    public const string v6_fonts_fa_regular_400_woff2 = "/functions/modules/fontawesome/v6/fonts/fa-regular-400.woff2";
    public const string v6_fonts_fa_solid_900_ttf = "/functions/modules/fontawesome/v6/fonts/fa-solid-900.ttf";
    public const string v6_fonts_fa_solid_900_woff2 = "/functions/modules/fontawesome/v6/fonts/fa-solid-900.woff2";
    public const string v6_fonts_fa_v4compatibility_ttf = "/functions/modules/fontawesome/v6/fonts/fa-v4compatibility.ttf";
    public const string v6_fonts_fa_v4compatibility_woff2 = "/functions/modules/fontawesome/v6/fonts/fa-v4compatibility.woff2";
    /// <summary>
    /// There are three v6 metadata JSON files: icon families, icons and shims.
    /// </summary>
    public const string v6_metadata_icon_families_json = "/functions/modules/fontawesome/v6/metadata/icon-families.json";
    public const string v6_metadata_icons_json = "/functions/modules/fontawesome/v6/metadata/icons.json";
    public const string v6_metadata_shims_json = "/functions/modules/fontawesome/v6/metadata/shims.json";
    /// <summary>
    /// These are the entry SCSS files for the v6 styles: brands, the main fontawesome file,
    /// regular, solid and v4 shims.
    /// </summary>
    public const string v6_scss_brands_scss = "/functions/modules/fontawesome/v6/scss/brands.scss";
    public const string v6_scss_fontawesome_scss = "/functions/modules/fontawesome/v6/scss/fontawesome.scss";
    public const string v6_scss_regular_scss = "/functions/modules/fontawesome/v6/scss/regular.scss";
    public const string v6_scss_solid_scss = "/functions/modules/fontawesome/v6/scss/solid.scss";
    public const string v6_scss_v4_shims_scss = "/functions/modules/fontawesome/v6/scss/v4-shims.scss";
    /// <summary>
    /// Files whose names start with an underscore are Sass partials, which Sass does not compile on
    /// their own; their constant names show this as a double underscore after scss. Within each
    /// group the constants are in alphabetical order.
    /// </summary>
    public const string v6_scss__animated_scss = "/functions/modules/fontawesome/v6/scss/_animated.scss";
    public const string v6_scss__bordered_pulled_scss = "/functions/modules/fontawesome/v6/scss/_bordered-pulled.scss";
    public const string v6_scss__core_scss = "/functions/modules/fontawesome/v6/scss/_core.scss";
    public const string v6_scss__fixed_width_scss = "/functions/modules/fontawesome/v6/scss/_fixed-width.scss";
    public const string v6_scss__functions_scss = "/functions/modules/fontawesome/v6/scss/_functions.scss";
    public const string v6_scss__icons_scss = "/functions/modules/fontawesome/v6/scss/_icons.scss";
    public const string v6_scss__list_scss = "/functions/modules/fontawesome/v6/scss/_list.scss";
    public const string v6_scss__mixins_scss = "/functions/modules/fontawesome/v6/scss/_mixins.scss";
    public const string v6_scss__rotated_flipped_scss = "/functions/modules/fontawesome/v6/scss/_rotated-flipped.scss";
    public const string v6_scss__screen_reader_scss = "/functions/modules/fontawesome/v6/scss/_screen-reader.scss";
    public const string v6_scss__shims_scss = "/functions/modules/fontawesome/v6/scss/_shims.scss";
    public const string v6_scss__sizing_scss = "/functions/modules/fontawesome/v6/scss/_sizing.scss";
    public const string v6_scss__stacked_scss = "/functions/modules/fontawesome/v6/scss/_stacked.scss";
    public const string v6_scss__variables_scss = "/functions/modules/fontawesome/v6/scss/_variables.scss";
}
