/*
 * Builds the HTML head fragment for pages: a title placeholder, meta tags, extra elements, and
 * stylesheet links, with script markup produced separately. Each piece comes from a Cached value
 * built on first read. Invalidate drops all six values, so the next read rebuilds them from the
 * current CSS and Javascript file records and the registered page hooks. Construction triggers the
 * pages3-head-tag-builder hook synchronously with this builder, then writes style overrides if
 * needed. Curly-brace placeholders such as {Title} stay literal in the cached markup, and callers
 * fill the title through ReplacePlaceholder. JavascriptCompileRequest tracks a compile of a
 * builder's scripts through marker files beside the target path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.HtmlElements;

namespace Selmelio.Module.Pages3
{

    /// <summary>
    /// The caches nest: Cache reads MetaTags and CssCache, and CssCache reads Stylesheets. That is
    /// why Invalidate clears every layer rather than only the outer string.
    /// </summary>
    [HookEmitter("pages3-head-tag-builder", typeof(HeadTagBuilder))]
    public class HeadTagBuilder
    {
        /// <summary>
        /// Resolved through the pages API extension on each access instead of being stored.
        /// </summary>
        API API => APIExtensions.PagesAPI(WEBSITE);

        public HeadTagBuilder(iWebsite website)
        {
            WEBSITE = website;
            _MetaTags = new Cached<HtmlHeadersMetaTags>(MetaTagsGetter);
            _Stylesheets = new Cached<HtmlHeadersCss>(StylesheetsGetter);
            _JavascriptBuilder = new Cached<JavascriptBuilder>(JavascriptBuilderGetter);
            _Cache = new Cached<string>(CacheGetter);
            _CssCache = new Cached<string>(CssCacheGetter);
            _JsCache = new Cached<string>(JsCacheGetter);
            // Blocks the constructor on the async hook trigger, so handlers finish before the
            // builder is used.
            Initialize().GetAwaiter().GetResult();
        }

        public void Invalidate()
        {
            _MetaTags.Invalidate();
            _Stylesheets.Invalidate();
            _JavascriptBuilder.Invalidate();
            _Cache.Invalidate();
            _CssCache.Invalidate();
            _JsCache.Invalidate();
        }


        /// <summary>
        /// Extra head elements keyed by name; OtherHtml emits them after the meta tags.
        /// </summary>
        public Dictionary<string, iHtmlElement> Html { get; } = new Dictionary<string, iHtmlElement>();

        public const string MetaViewPortDefault = "width=device-width, minimum-scale=1.0, initial-scale=1.0, maximum-scale=1.0, user-scalable=no";

        /// <summary>
        /// Read when MetaTags is built, so a change takes effect only after Invalidate.
        /// </summary>
        public static string MetaViewPort { get; set; } = MetaViewPortDefault;

        public const string PublicCssPath = "/files/css";
        public const string StyleOverrideUrl = "/files/css/style-overrides.css";
        public const string AboveTheFoldUrl = "/files/css/above-the-fold.css";

        /// <summary>
        /// Checked by StyleOverrideHtml each time CssCache is built.
        /// </summary>
        public static bool AutomaticallyIncludeStyleOverrides { get; set; } = true;

        /// <summary>
        /// Maps the page name to the text placed in the title; by default it returns the name
        /// unchanged.
        /// </summary>
        public static Func<string, string> TitleGenerator { get; set; } = (string name) => name;

        public iWebsite WEBSITE { get; }

        Cached<HtmlHeadersMetaTags> _MetaTags { get; }
        public HtmlHeadersMetaTags MetaTags => _MetaTags.Value;
        /// <summary>
        /// Values in braces are placeholders kept literal in the markup, while og:site_name takes
        /// the settings' PageTitleSuffix at build time. The OnMetaTags hooks run last, so they
        /// receive the full default set.
        /// </summary>
        private HtmlHeadersMetaTags MetaTagsGetter()
        {
            var metaTags = new HtmlHeadersMetaTags();

            metaTags.Add("name", "description", "content", "{Description}");
            metaTags.Add("name", "keywords", "content", "{Keywords}");

            metaTags.Add("name", "apple-mobile-web-app-title", "content", "{Title}");
            metaTags.Add("name", "mobile-web-app-title", "content", "{Title}");
            metaTags.Add("name", "theme-color", "content", "{ThemeColor}");
            metaTags.Add("name", "author", "content", "{Author}");
            metaTags.Add("name", "viewport", "content", MetaViewPort);
            metaTags.Add("http-equiv", "Content-Type", "content", $"text/html; charset=utf-8");
            metaTags.Add("http-equiv", "X-UA-Compatible", "content", "IE=EDGE;");
            metaTags.Add("name", "apple-mobile-web-app-capable", "content", "yes");
            metaTags.Add("name", "apple-mobile-web-app-status-bar-style", "content", "black-translucent");
            metaTags.Add("name", "mobile-web-app-capable", "content", "yes");
            metaTags.Add("name", "mobile-web-app-status-bar-style", "content", "black-translucent");
            metaTags.Add("name", "format-detection", "content", "telephone=no");

            // An interpolated string with doubled braces yields a single-braced placeholder, e.g.
            // $"{{ImageUrl}}" becomes {ImageUrl}.
            metaTags.Add("property", "og:image", "content", $"{{ImageUrl}}");
            metaTags.Add("property", "og:image", "width", $"{{ImageWidth}}");
            metaTags.Add("property", "og:image", "height", $"{{ImageHeight}}");
            metaTags.Add("property", "og:title", "content", $"{{Title}}");
            metaTags.Add("property", "og:description", "content", $"{{Description}}");
            metaTags.Add("property", "og:locale", "content", $"{{Locale}}");
            metaTags.Add("property", "og:site_name", "content", API.Settings.PageTitleSuffix);
            metaTags.Add("property", "og:url", "content", $"{{Url}}");

            foreach (var hook in Page.Hooks.OnMetaTags)
                hook(metaTags);

            return metaTags;
        }


        Cached<HtmlHeadersCss> _Stylesheets { get; }
        public HtmlHeadersCss Stylesheets => _Stylesheets.Value;
        /// <summary>
        /// Enabled CSS file records go in ascending ListOrder and are kept out of the compiled
        /// bundle, so each keeps its own link. Hooks then add their stylesheets after them.
        /// </summary>
        private HtmlHeadersCss StylesheetsGetter()
        {
            var styles = new HtmlHeadersCss(WEBSITE);


            foreach (var i in API.CSSFiles.All.Values.Where(i => i.IsEnabled).OrderBy(i => i.ListOrder))
                styles
                    .Add(i.FileUrl)
                    .IsIncludedInCompile = false;


            foreach (var hook in Page.Hooks.OnCss)
                hook(styles);

            return styles;
        }





        Cached<JavascriptBuilder> _JavascriptBuilder { get; }
        public JavascriptBuilder Javascripts => _JavascriptBuilder.Value;
        /// <summary>
        /// Unlike the stylesheets, hooks run first here, so hook scripts come before the enabled
        /// external files, which follow in ListOrder.
        /// </summary>
        private JavascriptBuilder JavascriptBuilderGetter()
        {
            var js = new JavascriptBuilder(WEBSITE);

            foreach (var hook in Page.Hooks.OnJavascriptBuilder)
                hook(js);

            foreach (var i in API.JavascriptFiles.All.Values.Where(i => i.IsEnabled).OrderBy(i => i.ListOrder))
                js.AddExternal(i.FileUrl);

            return js;
        }

        /// <summary>
        /// Joins each element's HTML in the dictionary's enumeration order.
        /// </summary>
        public string OtherHtml()
        {
            var builder = new StringBuilder();

            var htmlArray = Html.Values.ToArray();

            foreach (var item in htmlArray)
                builder.Append(item.ToHtml());

            return builder.ToString();
        }

        public async Task Initialize()
        {
            await WEBSITE.HOOKS.Trigger("pages3-head-tag-builder", this);
            // Runs after the hooks; overrides are also written each time Cache is rebuilt.
            API.StyleOverrides.WriteIfNecessary();
        }

        public bool IsUsingCompiled => IsUsingCompiledGetter();
        /// <summary>
        /// A development environment or a /mergeignore. file in the site file system selects the
        /// per-file markup, and anything else selects production markup. This is evaluated on every
        /// read, but CssCache and JsCache keep their result until Invalidate.
        /// </summary>
        private bool IsUsingCompiledGetter()
        {
            if (WEBSITE.ENVIRONMENT.IsDevelopment) return false;

            if (WEBSITE.FILESYSTEM.fileExists("/mergeignore.")) return false;

            return true;
        }


        Cached<string> _Cache { get; }
        public string Cache => _Cache.Value;
        /// <summary>
        /// The head order is title placeholder, meta tags, Html elements, then the style override
        /// link and stylesheets; script markup comes from ToHtmlJs instead.
        /// </summary>
        private string CacheGetter()
        {
            API.StyleOverrides.WriteIfNecessary();

            var builder = new StringBuilder();

            builder.Append("<title>{Title}</title>");

            builder.Append(MetaTags.ToHtml());

            builder.Append(OtherHtml());

            builder.Append(CssCache);

            return builder.ToString();
        }

        /// <summary>
        /// Fills only the title placeholder and leaves the others for later replacement.
        /// TitleGenerator runs on each call, so its output is never stored in the cache.
        /// </summary>
        public string ToHtmlOther(string title)
        =>
            Cache.ReplacePlaceholder("title", TitleGenerator(title));

        /// <summary>
        /// Produces the same string as ToHtmlOther for the same title.
        /// </summary>
        public string ToHtml(string title, string slug)
        => Cache.ReplacePlaceholder("title", TitleGenerator(title));


        Cached<string> _CssCache { get; }
        string CssCache => _CssCache.Value;
        /// <summary>
        /// The style override link, when enabled, precedes all stylesheet links in both modes.
        /// </summary>
        private string CssCacheGetter()
        {
            if (IsUsingCompiled)
                return StyleOverrideHtml() + Stylesheets.ToProductionHtml();

            return StyleOverrideHtml() + Stylesheets.ToHtml();
        }
        public string ToHtmlCss() => CssCache;


        string StyleOverrideHtml()
        {
            if (!AutomaticallyIncludeStyleOverrides)
                return string.Empty;

            // The link is emitted without existence checking and kept out of compilation.
            var link = new Link(WEBSITE, StyleOverrideUrl) { ExistenceChecking = false, IsIncludedInCompile = false };
            return link.ToHtml();
        }


        Cached<string> _JsCache { get; }
        string JsCache => _JsCache.Value;
        /// <summary>
        /// In compiled mode the merged script tag comes before the builder's production markup;
        /// otherwise only the builder's own markup is returned.
        /// </summary>
        private string JsCacheGetter()
        {
            if (IsUsingCompiled)
                return CompiledJsHtml() + Javascripts.ToProductionHtml();

            return Javascripts.ToHtml();
        }
        public string ToHtmlJs(string slug) => JsCache;



        string CompiledJsHtml()
        {
            // Loaded with the async attribute and itself excluded from compilation.
            var script = new Script(WEBSITE, "/js/merged.min.js") { ExistenceChecking = false, IsIncludedInCompile = false, IsAsync = true };
            return script.ToHtml();
        }


    }
    /// <summary>
    /// Describes one compile of a builder's scripts into TargetPath, coordinated through sibling
    /// files: TargetPath.compiling marks a run in progress, and TargetPath.errors holds error text.
    /// </summary>
    public class JavascriptCompileRequest
    {
        /// <summary>
        /// Default progress sink prints the percentage and message, e.g. (50, "minify") prints "50%
        /// minify".
        /// </summary>
        public Action<double, string> Logger { get; } = (double pct, string text) => Console.WriteLine($"{pct}% {text}");

        public JavascriptCompileRequest(JavascriptBuilder builder, string targetPath)
        {
            JavascriptBuilder = builder;
            TargetPath = targetPath;
        }

        iWebsite WEBSITE => JavascriptBuilder.WEBSITE;

        public JavascriptBuilder JavascriptBuilder { get; }
        public string TargetPath { get; }
        public string NotificationUrl => TargetPath + ".compiling";

        /// <summary>
        /// Checks the marker through the site file system and then through its local path. It
        /// counts only while its last write is under 5 minutes old, e.g. written at 10:00 it reads
        /// as in progress until 10:05, so a leftover marker stops blocking after that.
        /// </summary>
        public bool IsInProgress()
        {
            if (!WEBSITE.FILESYSTEM.fileExists(NotificationUrl))
                return false;

            var fi = new System.IO.FileInfo(WEBSITE.FILESYSTEM.castLocalFile(NotificationUrl));

            if (!fi.Exists)
                return false;

            var elapsed = DateTime.Now - fi.LastWriteTime;
            return elapsed.TotalMinutes < 5;
        }

        /// <summary>
        /// Writes an empty marker; its write time starts the 5-minute window.
        /// </summary>
        public void WriteNotification()
        => WEBSITE.FILESYSTEM.writeFileURL(NotificationUrl, "");

        public void WriteErrors(string errorMessage)
            => WEBSITE.FILESYSTEM.writeFileURL(TargetPath + ".errors", errorMessage);

        public void DeleteErrors()
        => WEBSITE.FILESYSTEM.deleteFile(TargetPath + ".errors");

        public void DeleteNotification() => WEBSITE.FILESYSTEM.deleteFile(NotificationUrl);



    }

}
