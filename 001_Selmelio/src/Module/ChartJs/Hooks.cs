/*
 * Exposes two request hooks. One returns the chart script paths a page must load. The other
 * resolves a realtime data handler from the request and hands the request to it, and the request
 * then stays open as an event stream.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System.Linq;

namespace Selmelio.Module.ChartJs
{
  public class Hooks : WebsiteHooks
  {
    public const string GetDependenciesHook = "chart-js-dependencies";
    public const string RealtimeDataHook = "chart-js-realtime-data";

    API API => WEBSITE.ChartJsAPI();

    public Hooks(iWebsite website) : base(website) { }

    [WebsiteRequest(GetDependenciesHook)]
    public void OnGetDependencies(WebsiteRequest req) => req["data"] = JavascriptDependencies;

    [ArgyleFoxRequest(GetDependenciesHook)]
    public void OnGetDependencies(ArgyleFoxRequest req) => req["data"] = JavascriptDependencies;

    public static readonly string[] JavascriptResources = new string[] { "/functions/modules/chartjs/js/v371/chart.js", "/functions/modules/chartjs/js/v371/chartjs-adapter-moment.js", "/functions/modules/chartjs/js/v371/chartjs-plugin-labels.js", "/functions/modules/chartjs/js/v371/chartjs-plugin-streaming.js", "/functions/modules/chartjs/js/v371/modifications.js" };
    /// <summary>
    /// Computed once when the class is initialized, turning each raw path into a resource path.
    /// </summary>
    public static readonly string[] JavascriptDependencies = JavascriptResources.Select(i => i.ToJavascriptResourcePath()).ToArray();

    [ArgyleFoxRequest(RealtimeDataHook)]
    public void OnRealtimeData(ArgyleFoxRequest req)
    {
      // The handler is picked by the hookname and hookitemid query values. An unknown type or a
      // failed creation ends the request with an error message instead of a stream.
      if (API.RealtimeDataHandlers.GetOrCreate(req.Q("hookname"), req.QInt("hookitemid"), out var handler) == false || handler is null)
      {
        Logger.Important("Realtime Chart data handler not found. hook=" + req.Q("hook"));
        req.SetErrorMessage("Realtime Chart data handler not found.");
        return;
      }

      // Connect blocks until the client stops or its wait times out.
      handler.Connect(req);
    }
  }
}
