/*
 * Renders one chart inside a tab. The getter passed in is wrapped in Cached, ToHtml reads that
 * cached value, and Invalidate hands off to the cache.
 */
using Selmelio.Core;
using Selmelio.Module.ChartJs.Model;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.ChartJs
{
  public class ChartPlugin<TRequest> : iPlugin<TRequest> where TRequest : class, iWebsiteRequest
  {
    private Tab<TRequest> Tab { get; }
    public ChartPlugin(Tab<TRequest> tab, Func<Chart> chartDataGetter)
    {
      Tab = tab;
      DataGetter = chartDataGetter;
      Data = new Cached<Chart>(DataGetter);
    }

    private Func<Chart> DataGetter { get; }
    private Cached<Chart> Data { get; }

    static readonly string[] JavascriptResourcePaths = new string[] { "/functions/modules/chartjs/js/appchart.js".ToJavascriptResourcePath() };

    /// <summary>
    /// The chart JSON is base64-encoded so its double quotes cannot close the data-chart-data
    /// attribute. The outer chart element carries the attribute that names appchart.js.
    /// </summary>
    public string ToHtml(TRequest req) => "<chart " + PageSection.GetJavascriptsAttribute(JavascriptResourcePaths) + "><canvas data-chart-data=\"" + Data.Value.ToJson().ToBase64() + "\"></canvas></chart>";
    public void Invalidate() => Data.Invalidate();
  }
}
