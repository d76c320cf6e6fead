/*
 * Holds the site paths to the module's map file and to its jQuery scripts, which live in the
 * sections/js folder.
 */
using Selmelio.Core.APIs;
using Selmelio.Database;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Do;

public static class RESOURCES
{
    public const String map_json                       = "/functions/modules/do/map.json";
    /// <summary>
    /// Three numbered script variants sit side by side: jquery.do.js, jquery.do2.js and
    /// jquery.do3.js.
    /// </summary>
    public const String Sections_js_jquery_do_js       = "/functions/modules/do/sections/js/jquery.do.js";
    public const String Sections_js_jquery_do2_js      = "/functions/modules/do/sections/js/jquery.do2.js";
    public const String Sections_js_jquery_do3_js      = "/functions/modules/do/sections/js/jquery.do3.js";
    /// <summary>
    /// The input-field script also has a second variant, doinputfield2.
    /// </summary>
    public const String Sections_js_jquery_doInputButton_js = "/functions/modules/do/sections/js/jquery.doinputbutton.js";
    public const String Sections_js_jquery_doInputField_js  = "/functions/modules/do/sections/js/jquery.doinputfield.js";
    public const String Sections_js_jquery_doInputField2_js = "/functions/modules/do/sections/js/jquery.doinputfield2.js";
}
