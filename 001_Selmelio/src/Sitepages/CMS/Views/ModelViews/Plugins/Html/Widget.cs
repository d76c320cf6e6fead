/*
 * Base for HTML widgets: a subclass supplies the inner markup through ToHtml, and _ToHtml wraps it
 * in an outer div carrying the CSS type, one size attribute per breakpoint and an optional scripts
 * attribute, around an inner div of class widget-inner. Sizes default to Full for the two smallest
 * breakpoints, Half for Medium, and the enum's default value for Large and ExtraLarge.
 */
using Selmelio.Core;
using Selmelio.Module.Pages3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html {
    public abstract class Widget<TRequest> where TRequest : class, iWebsiteRequest
    {
        public Widget(ObjectHtml<TRequest> html, string cssType) {
            this.Html = html;
            this.CssType = cssType;
        }

        public ObjectHtml<TRequest> Html { get; }
        public string CssType { get; }

        public Sizes ExtraSmall { get; set; } = Sizes.Full;
        public Sizes Small { get; set; } = Sizes.Full;
        public Sizes Medium { get; set; } = Sizes.Half;
        public Sizes Large { get; set; }
        public Sizes ExtraLarge { get; set; }

        private Dictionary<string,Sizes> GetAllSizes()
        {
            return new Dictionary<string, Sizes>()
            {
                {nameof(ExtraSmall), ExtraSmall},
                {nameof(Small), Small},
                {nameof(Medium), Medium},
                {nameof(Large), Large},
                {nameof(ExtraLarge), ExtraLarge}
            };
        }

        /// <summary>
        /// One call fixes every breakpoint to the same Sizes value.
        /// </summary>
        public void SetAllSizesTo(Sizes size)
        {
            this.ExtraSmall = size;
            this.Small = size;
            this.Medium = size;
            this.Large = size;
            this.ExtraLarge = size;
        }

        public string[] JavascriptResourcePaths { get; set; }

        internal StringBuilder _ToHtml()
        {
            // Each size attribute starts with its own space, so the opening tag holds a double
            // space after the CSS type, and a space before the closing bracket when no scripts are
            // set.
            return new StringBuilder($"<div data-widget=\"{CssType}\" {GetSizeAttributes()} {GetJavascriptAttribute()}><div class=\"widget-inner\">")
                .Append(ToHtml())
                .Append("</div></div>");
            ;
        }

        public abstract string ToHtml();

        private string GetJavascriptAttribute()
        {
            // Null and empty arrays both leave the attribute out.
            if (JavascriptResourcePaths == null || JavascriptResourcePaths.Length == 0)
                return string.Empty;

            return PageSection.GetJavascriptsAttribute(JavascriptResourcePaths);
        }

        private StringBuilder GetSizeAttributes()
        {
           return GetSizeAttribute("xs", ExtraSmall)
                .Append(GetSizeAttribute("sm", Small))
                .Append(GetSizeAttribute("md", Medium))
                .Append(GetSizeAttribute("lg", Large))
                .Append(GetSizeAttribute("xlg", ExtraLarge))
                ;
        }

        private StringBuilder GetSizeAttribute(string code, Sizes size)
        {
            // Produces for example data-size-md="<name>" with the lower-cased name of the size,
            // preceded by a space.
            return new StringBuilder($" data-size-{code}=\"{size.ToName().ToLower()}\"");
        }
    }
}
