namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html;

/// <summary>
/// A plugin that puts a block of HTML in a tab. The tab keeps it in Htmls as well as in Contents,
/// and renders it through iPlugin.
/// </summary>
public interface iHtml<TRequest> : iPlugin<TRequest>
    where TRequest: class, iWebsiteRequest
{
}
