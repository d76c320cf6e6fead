using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// The main page of the back office: its template, with the scripts and stylesheets of the
    /// back office and of every plugin.
    /// </summary>
    public class IndexPage
    {
        public const string Title = "Back Office";

        public IndexPage(SolriVan api)
        {
            API = api;
        }

        private SolriVan API { get; }
        private iWebsite WEBSITE => API.WEBSITE;

        /// <summary>
        /// Builds the page for a signed-in request; false when the request has no session or the
        /// template is missing.
        /// </summary>
        public bool ToHtml(ArgyleFoxRequest req, out string html)
        {
            if (!req.IsAuthorized)
            {
                html = null;
                return false;
            }

            var template = WEBSITE.RESOURCES.Text(RESOURCES.Templates_index_html);

            if (template.IsEmpty())
            {
                ConsoleLogger.Important(WEBSITE, GetType(), "The template " + RESOURCES.Templates_index_html + " was not found");
                html = null;
                return false;
            }

            var sid = Uri.EscapeDataString(req.Session.Sid);

            var javascripts = new List<string>()
            {
                "/remote/?action=argylefox-js",
                "/remote/?action=argylefox-data-js&sid=" + sid
            };

            var stylesheets = new List<string>()
            {
                "/remote/?action=argylefox-index-splash-css",
                "/remote/?action=argylefox-css"
            };

            foreach (var controller in WEBSITE.RESOURCES.Controllers.All)
            {
                javascripts.AddRange(controller.SolriVanJavascripts().Select(p => p.ToJavascriptResourcePath()));
                stylesheets.AddRange(controller.SolriVanCssFiles().Select(p => p.ToCssResourcePath()));
            }

            html = template
                .ReplacePlaceholder("title", Title)
                .ReplacePlaceholder("sid", req.Session.Sid)
                .ReplacePlaceholder("user", System.Net.WebUtility.HtmlEncode(req.Session.User.Name))
                .ReplacePlaceholder("js", javascripts.Distinct().Select(p => p.ToJavascriptScriptTag()).Join(Environment.NewLine))
                .ReplacePlaceholder("css", stylesheets.Distinct().Select(p => p.ToCssLinkTag()).Join(Environment.NewLine));

            return true;
        }
    }

    /// <summary>
    /// Passes a "connector" request of the back office to the plugins that serve it, through the
    /// "connector" hook.
    /// </summary>
    public class Connector
    {
        public Connector(SolriVan api)
        {
            API = api;
        }

        private SolriVan API { get; }

        public void AddTo(ArgyleFoxRequest req)
        {
            API.WEBSITE.HOOKS.Trigger(WebsiteHooks.Hooks.SolriVanRequestConnector, req).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// The tool windows of the back office, by type. The Live View window is there for users that
    /// have not turned it off.
    /// </summary>
    public class ToolWindows
    {
        public ToolWindows(SolriVan api)
        {
            API = api;
            Add(new LiveViewWindow());
        }

        private SolriVan API { get; }

        private ConcurrentDictionary<string, Window> All { get; } = new ConcurrentDictionary<string, Window>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers a tool window; a window of the same type is replaced.
        /// </summary>
        public void Add(Window window)
        {
            All[window.Type] = window;
        }

        /// <summary>
        /// The windows the user may open.
        /// </summary>
        public Window[] For(User user)
        {
            return All.Values
                .Where(w => w.IsEnabled)
                .Where(w => !(w is LiveViewWindow) || user.IsLiveViewEnabled != false)
                .OrderBy(w => w.Name)
                .ToArray();
        }

        /// <summary>
        /// Answers the window of the type asked for.
        /// </summary>
        public bool OnOpen(ArgyleFoxRequest req, out string errorMessage)
        {
            var type = req.Q("type").OrDefault(() => req.P("type"));

            if (type.IsEmpty())
            {
                errorMessage = "No tool window was given.";
                return false;
            }

            var window = For(req.Session.User).FirstOrDefault(w => w.Type.IsSameAs(type));

            if (window == null)
            {
                errorMessage = "That tool window is not available. type=" + type;
                return false;
            }

            req["data"] = window;
            errorMessage = null;
            return true;
        }
    }
}
