/*
 * Contract for one tab in a plugin view: its request, view, name and display text, active flag,
 * HTML for the tab and its content, configuration and refresh.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan;
public interface iPluginViewTab
{
    Instance<ArgyleFoxRequest>      Request { get; }
    View<ArgyleFoxRequest>          View { get; }
    String                          Name { get; }
    String                          Label { get; set; }
    String                          Title { get; set; }
    String                          Icon { get; set; }
    Boolean                         IsActive { get; set; }
    String                          ToTabHtml();
    String                          ToContentHtml(ArgyleFoxRequest req);
    void                            To(ArgyleFoxRequest req);

    void EnsureConfigured();
    void Refresh();
}
