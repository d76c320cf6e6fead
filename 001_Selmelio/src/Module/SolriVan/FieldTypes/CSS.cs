/*
 * Defines five CMS field types for CSS values: colors, time spans, four-side box values, length
 * units and two-axis positions. Each type is registered under its own type key by a FieldType
 * attribute. Each constructor appends a fixed HTML snippet of sample values to the inherited
 * HelperText, so editors see format examples beside the input. Nothing here parses or validates
 * the entered value. CssColor also has ToModel, which builds a field definition whose description
 * carries the same snippet.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "CSS: Color")]
    public class CssColor : DatastoreItemField
    {
        public const string TYPE = "css-color";

        /// <summary>
        /// HTML markup, because it is appended to helper text and to field descriptions that are
        /// shown as HTML.
        /// </summary>
        public const string CSSColorHelperText =
            "<p>Some examples:</p>" +
            "<ul>" +
            "<li>#000000</li>" +
            "<li>rgba(0,0,0,0.5) - 0.5 is opacity</li>" +
            "<li>rgb(0,0,0)</li>" +
            "</ul>";

        public CssColor(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            // Appends rather than assigns, so any helper text set by the base constructor stays
            // ahead of the examples.
            HelperText += CSSColorHelperText;
        }

        public static DatastoreField.Model ToModel(string name, string label = "Color", string description = null) =>
            new DatastoreField.Model
            {
                Name = name,
                Label = label,
                Type = TYPE,
                Description = (description.OrDefault(string.Empty)) + CSSColorHelperText
            };
    }

    [FieldType("css-time", "CSS: Time Span")]
    public class CssTime : DatastoreItemField
    {
        public const string CSSTimeHelperText =
           "<p>Some examples:</p>" +
            "<ul>" +
            "<li>333ms</li>" +
            "<li>0.333s</li>" +
            "</ul>";

        public CssTime(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            HelperText += CSSTimeHelperText;
        }
    }

    [FieldType("css-trbl", "CSS: Top Right Bottom Left")]
    public class CssTRBL : DatastoreItemField
    {
        /// <summary>
        /// The ampersands are written as &amp;amp; because the snippet is HTML; they render as
        /// "top&amp;bottom".
        /// </summary>
        public const string CSSTRBLHelperText =
            "<p>Format:<br>top right bottom left OR top&amp;bottom left&amp;right</p>" +
            "<p>Some Examples:</p>" +
            "<ul>" +
            "<li>25px 30px 25px 30px</li>" +
            "<li>25px 30px</li>" +
            "</ul>";

        public CssTRBL(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            HelperText += CSSTRBLHelperText;
        }
    }

    [FieldType("css-unit", "CSS: Unit")]
    public class CssUnit : DatastoreItemField
    {
        public const string CSSUnitHelperText =
            "<p>Some Examples:</p>" +
            "<ul>" +
            "<li>12px</li>" +
            "<li>50%</li>" +
            "<li>1.5em</li>" +
            "<li>1.5rem</li>" +
            "<li>auto</li>" +
            "</ul>";

        public CssUnit(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            HelperText += CSSUnitHelperText;
        }
    }

    [FieldType("css-xy", "CSS: X-axis Y-axis")]
    public class CssXY : DatastoreItemField
    {
        public const string CSSXYHelperText =  
            "<p>Format:<br>x-axis y-axis</p>" +
            "<p>Some Examples:</p>" +
            "<ul>" +
            "<li>25px 25px</li>" +
            "<li>50% 50%</li>" +
            "<li>left top</li>" +
            "<li>center bottom</li>" +
            "</ul>";

        public CssXY(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            HelperText += CSSXYHelperText;
        }
    }
}
