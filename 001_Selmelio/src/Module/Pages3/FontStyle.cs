using Selmelio.Core;
using Selmelio.Module.TinyMce;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A font style of the website: a selector (the name, such as "h1" or ".intro p") with a font
    /// size in pixels, an optional font family and optional extra CSS declarations.
    /// </summary>
    public class FontStyle : OfItem
    {
        public const string Spid = "site-font-styles";

        public FontStyle(DatastoreItem item) : base(item)
        {
        }

        public double Size => Data.Get<double>("fontsize");

        public string FontFamily => Data.Get("fontfamily");

        /// <summary>
        /// Extra declarations written inside the style's rule, such as "font-weight: bold;".
        /// </summary>
        public string Css => Data.Get("css");

        /// <summary>
        /// The name shown in the style itself, for lists of styles.
        /// </summary>
        public string HtmlName => $"<span style=\"{WebUtility.HtmlEncode(Declarations())}\">{WebUtility.HtmlEncode(Name)}</span>";

        private string SizeText => Size.ToString(CultureInfo.InvariantCulture);

        private string Declarations()
        {
            var sb = new StringBuilder();
            if (Size > 0)
            {
                sb.Append("font-size:").Append(SizeText).Append("px;");
            }
            if (!FontFamily.IsEmpty())
            {
                sb.Append("font-family:").Append(FontFamily).Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// The style as one CSS rule, e.g. "h1{font-size:32px;}"; empty when there is no selector.
        /// </summary>
        public string ToCss()
        {
            if (Name.IsEmpty())
            {
                return string.Empty;
            }

            var css = Css.IsEmpty() ? string.Empty : Css.Trim();
            if (css.Length > 0 && !css.EndsWith(";") && !css.EndsWith("}"))
            {
                css += ";";
            }

            return Name + "{" + Declarations() + css + "}\n";
        }

        /// <summary>
        /// The style as an entry of TinyMCE's style menu.
        /// </summary>
        public Configuration.Style ToTinyMceStyle()
        {
            var style = new Configuration.Style
            {
                Title = Name,
                Selector = Name,
            };

            if (Size > 0)
            {
                style.Styles["font-size"] = SizeText + "px";
            }
            if (!FontFamily.IsEmpty())
            {
                style.Styles["font-family"] = FontFamily;
            }

            return style;
        }

        public class Model : OfItemData<FontStyle>
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("fontsize")]
            public double? Size { get; set; }

            [JsonProperty("fontfamily")]
            public string FontFamily { get; set; }

            [JsonProperty("active")]
            public bool? IsEnabled { get; set; } = true;
        }
    } // FontStyle
}
