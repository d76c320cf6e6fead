/*
 * A text field for a CSS background shorthand. It adds an HTML guide with the format and examples
 * to the field's helper text.
 */
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType("css-background", "CSS: Background")]
public class CssBackground : DatastoreItemField
{
    public const string HelperDescription =
@"<p>Format:<br />bg-color bg-image position/bg-size bg-repeat bg-origin bg-clip bg-attachment</p>"
+ @"<p>Example:</p>"
+ @"<ul>"
+ @"<li>#00ff00 url(/files/public-files/app/smiley.png) no-repeat fixed center</li>"
+ @"<li>#000000</li>"
+ @"<li>url(/files/some-file.jpg)</li>"
+ @"</ul>";

    public CssBackground(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        // Appends rather than replaces, so any helper text the base field set stays in front of
        // the guide.
        HelperText += HelperDescription;
    }
}
