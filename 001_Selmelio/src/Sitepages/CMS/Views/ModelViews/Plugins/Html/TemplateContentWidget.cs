/*
 * Widget that fetches a template on each render and fills its placeholders from named delegates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html {
    public class TemplateContentWidget<TRequest> : Widget<TRequest> where TRequest : class, iWebsiteRequest {
        public TemplateContentWidget(ObjectHtml<TRequest> html, Func<string> templateGetter, Dictionary<string, Func<string>> parsers) : base(html, "TemplateContent") {
            this.TemplateGetter = templateGetter;
            this.Parsers = parsers;
        }
        private Func<string> TemplateGetter { get; }
        private Dictionary<string,Func<string>> Parsers { get; }
        public override string ToHtml()
        {
            var html = TemplateGetter.Invoke();

            // Each parser is invoked once per render, and each replacement works on the result of
            // the previous one, in dictionary order.
            foreach(var item in Parsers)
                html = html.ReplacePlaceholder(item.Key, item.Value.Invoke());

            return html;
        }
    }
}
