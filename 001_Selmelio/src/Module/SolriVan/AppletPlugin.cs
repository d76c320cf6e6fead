/*
 * Renders an applet tab as HTML. It reads the tab's HTML resource text and fills its "js", "css"
 * and "id" placeholders from the same tab.
 */
#nullable enable
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System;
using System.Linq;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan
{
    public class AppletPlugin : iPlugin<ArgyleFoxRequest>
    {
        AppletTab Tab { get; }
        iWebsite WEBSITE => Tab.WEBSITE;
        internal AppletPlugin(AppletTab appletTab)
        {
            this.Tab = appletTab;
        }

        public void Invalidate()
        {
            
        }

        /// <summary>
        /// Each JavaScript path becomes a script tag and each CSS path a link tag, one per line.
        /// All resources are read through the tab's own website.
        /// </summary>
        public string ToHtml(ArgyleFoxRequest req)
        {
            return WEBSITE.RESOURCES.Text(Tab.HtmlResourcePath())
            .ReplacePlaceholder("js", Tab.JavascriptResourcePaths().Select(i => i.ToJavascriptResourceScriptTag()).Join(Environment.NewLine))
            .ReplacePlaceholder("css", Tab.CssResourcePaths().Select(i => i.ToCssResourceLinkTag()).Join(Environment.NewLine))
            .ReplacePlaceholder("id", this.Tab.Id().ToString());
        }
    }
}
