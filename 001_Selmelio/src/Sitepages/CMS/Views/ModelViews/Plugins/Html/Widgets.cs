/*
 * Ordered list of widgets belonging to one ObjectHtml, with Add overloads that wrap a string, a
 * generator or a template with parsers into a new widget, add it and return it for further setup.
 * ToHtml renders every widget in insertion order inside a div of class app-widgets.
 */
using Selmelio.Core;
using Selmelio.Module.Pages3;
using System;
using System.Collections.Generic;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html {
    public class Widgets<TRequest> where TRequest : class, iWebsiteRequest{
        public Widgets(ObjectHtml<TRequest> table) {
            this.Html = table;
        }
        public ObjectHtml<TRequest> Html { get; }
        private List<Widget<TRequest>> All { get; } = new List<Widget<TRequest>>();

        public void Add(Widget<TRequest> widget)
        {
            All.Add(widget);
        }

        public ContentWidget<TRequest> Add(Func<string> htmlGenerator)
        {
            var widget = new ContentWidget<TRequest>(Html, htmlGenerator);
            Add(widget);
            return widget;
        }

        public ContentWidget<TRequest> Add(string html)
        {
            // The fixed string is captured, so this widget renders the same HTML every time.
            var widget = new ContentWidget<TRequest>(this.Html, () => html);
            Add(widget);
            return widget;
        }

        public TemplateContentWidget<TRequest> Add(Func<string> templateGetter,Dictionary<string,Func<string>> parsers)
        {
            var widget = new TemplateContentWidget<TRequest>(this.Html, templateGetter, parsers);
            Add(widget);
            return widget;
        }

        public StringBuilder ToHtml()
        {
            var html = new StringBuilder("<div class=\"app-widgets\">");

            // Iterates a snapshot, so a widget added during rendering does not break the loop and
            // only appears on the next render.
            foreach (var widget in All.ToArray())
                html.Append(widget._ToHtml());

            html.Append("</div>");

            return html;
        }
    }
}
