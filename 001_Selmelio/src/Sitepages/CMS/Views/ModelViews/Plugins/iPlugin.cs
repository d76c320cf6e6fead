/*
 * Minimal plugin contract: render HTML for a request, and invalidate.
 */
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

public interface iPlugin<TRequest>
    where TRequest: class, iWebsiteRequest
{
    string ToHtml(TRequest req);
    void Invalidate();
}
