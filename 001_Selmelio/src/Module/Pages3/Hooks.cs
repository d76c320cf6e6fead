using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Connects the module to the site: the pages of the public site and their resources, the
    /// manager buttons of the admin slider and the editors of the module's datastores.
    /// </summary>
    public class Hooks : WebsiteHooks
    {
        private API API => WEBSITE.PagesAPI();

        public Hooks(iWebsite website) : base(website)
        {
        }

        #region Public site

        public const string NotFoundSlug = "/404/";

        /// <summary>
        /// Every path nothing else serves (the "404" action of the public request context): a
        /// redirect from it, else the page at its slug, else a virtual page; else the path is
        /// counted as missed and the "/404/" page answers with status 404.
        /// </summary>
        [WebsiteRequest("404")]
        public async Task OnPageRequest(WebsiteRequest req)
        {
            var path = req.HttpContext.Request.Path.Value.OrDefault("/");
            var slug = new Slug(path).Value;

            if (API.Redirects.GetByFrom(path, out var redirect) && redirect.IsValid())
            {
                Redirect(req, redirect.To, redirect.HttpStatusCode);
                return;
            }

            // A page's 301s are named by its old slugs.
            var moved = API.Pages.Page301s.All.Values.FirstOrDefault(r => r.IsEnabled && new Slug(r.Name).Value == slug);
            if (moved != null && API.Pages.Get(moved.PageId, out var movedTo))
            {
                Redirect(req, movedTo.Slug, 301);
                return;
            }

            if (API.Pages.LookUp.TryGetValue(slug, out var page) && page.IsEnabled)
            {
                API.Visitors.Track(req.HttpContext, path);
                var html = await Send(req, page, 200);
                // On the live site the page is kept as files in its folder, so the next request
                // is served as a static file until the live site cache is cleared.
                if (WEBSITE.ENVIRONMENT.IsLive)
                {
                    WEBSITE.FILESYSTEM.writeFileURL(page.Slug + "index.html", html);
                    WEBSITE.FILESYSTEM.writeFileURL(page.Slug + "data.js", page.ToJavaScript());
                    WEBSITE.FILESYSTEM.writeFileURL(page.Slug + "data.txt", page.ToJson());
                }
                return;
            }

            if (API.Pages.Controllers.GetPage(path, out var virtualPage))
            {
                API.Visitors.Track(req.HttpContext, path);
                await Send(req, virtualPage, 200);
                return;
            }

            API.f404s.Log(path);
            if (API.Pages.LookUp.TryGetValue(NotFoundSlug, out var notFound))
            {
                await Send(req, notFound, 404);
            }
        }

        private static void Redirect(WebsiteRequest req, string url, int statusCode)
        {
            req.HttpContext.Response.StatusCode = statusCode;
            req.HttpContext.Response.Headers.Location = url;
            req.End();
        }

        /// <summary>
        /// The site stylesheet and script bundle are written first when missing, as before any
        /// HTML page.
        /// </summary>
        private async Task<string> Send(WebsiteRequest req, IPage page, int statusCode)
        {
            API.Pages.WriteMinifiedsIfNecessary();
            var html = await page.ToHtml();
            req.HttpContext.Response.StatusCode = statusCode;
            req.SendHtml(html);
            return html;
        }

        /// <summary>
        /// The page at "url" rendered from its sections' drafts; the url Page.DraftPreviewUrl
        /// gives.
        /// </summary>
        [ArgyleFoxRequest("pages-datastore-item-draft-preview")]
        public void OnDraftPreview(ArgyleFoxRequest req)
        {
            if (!API.Pages.LookUp.TryGetValue(new Slug(req.Q("url")).Value, out var page))
            {
                req.SetErrorMessage("Page not found.");
                return;
            }
            req.SendHtml(page.ToDraftPreview());
        }

        /// <summary>
        /// The resource at "url": a resource controller's embedded resource or the site's file,
        /// as the resource paths (ToJavascriptResourcePath, ToImageResourcePath...) address it.
        /// Only the types a resource controller may send (IsSendable) go out; others answer 404.
        /// </summary>
        [WebsiteRequest("resource-js")]
        [WebsiteRequest("resource-css")]
        [WebsiteRequest("resource-image")]
        public void OnResource(WebsiteRequest req)
        {
            var url = req.Q("url");
            if (!WEBSITE.FILESYSTEM.isAllowedExt(url))
            {
                req.SetAs404();
                req.End();
                return;
            }
            ResourceFileSender.Send(req, url);
        }

        #endregion

        [Hook("cms-slider")]
        public void OnCmsSlider(Slider slider)
        {
            Views.PagesManager.View.AddTo(slider.AdminSettings);
            Views.CSSManager.View.AddTo(slider.AdminSettings);
            Views.JavascriptManager.View.AddTo(slider.AdminSettings);
            Views.LibrarySectionsManager.View.AddTo(slider.AdminSettings);
            Views.VisitorsManager.View.AddTo(slider.AdminSettings);
            Views.WebResourcesManager.View.AddTo(slider.AdminSettings);
        }

        [Editor(Page.Spid)]
        public void OnPage(Editor editor)
        {
            if (API.Pages.Get(editor.Id, out var page))
            {
                page.AddTo(editor);
            }
        }

        [Editor(PageSection.Spid)]
        public void OnPageSection(Editor editor)
        {
            if (API.Pages.Sections.Get(editor.Id, out var section))
            {
                section.AddTo(editor);
            }
        }

        [Editor(CSSFile.Spid)]
        public void OnCssFile(Editor editor)
        {
            if (API.CSSFiles.Get(editor.Id, out var file))
            {
                file.AddTo(editor);
            }
        }

        [Editor(CustomCss.Spid)]
        public void OnCustomCss(Editor editor)
        {
            if (API.CustomCssEntries.Get(editor.Id, out var entry))
            {
                entry.AddTo(editor);
            }
        }

        [Editor(JavascriptFile.Spid)]
        public void OnJavascriptFile(Editor editor)
        {
            if (API.JavascriptFiles.Get(editor.Id, out var file))
            {
                file.AddTo(editor);
            }
        }

        [Editor(JavascriptCompiler.Spid)]
        public void OnJavascriptCompiler(Editor editor)
        {
            if (API.JavascriptCompilers.Get(editor.Id, out var compiler))
            {
                compiler.AddTo(editor);
            }
        }

        [Editor(WebResourcePack.Spid)]
        public void OnWebResourcePack(Editor editor)
        {
            if (API.WebResourcePacks.Get(editor.Id, out var pack))
            {
                pack.AddTo(editor);
            }
        }

        [Editor(MediaQueriesSettings.Spid)]
        public void OnMediaQueries(Editor editor)
        {
            API.MediaQueries.AddTo(editor);
        }
    } // Hooks
}
