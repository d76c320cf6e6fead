using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Connects the module to the back office: the manager buttons of the admin slider and the
    /// editors of the module's datastores.
    /// </summary>
    public class Hooks : WebsiteHooks
    {
        private API API => WEBSITE.PagesAPI();

        public Hooks(iWebsite website) : base(website)
        {
        }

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
