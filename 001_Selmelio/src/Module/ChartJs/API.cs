/*
 * Gives a website one shared entry point to the chart module. The API object lazily builds the
 * profile list, the registry of realtime data handlers and the settings record. The extension
 * methods fetch that object or attach a chart to a tab.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.ChartJs
{
  public class API
  {
    public const string Module = "ChartJs";

    public iWebsite WEBSITE { get; }
    public API(iWebsite website)
    {
      WEBSITE = website;
      _Profiles = ApplicationExtensions.GetLazy<Profiles>(() => new Profiles(this));
      _RealtimeDataHandlers = ApplicationExtensions.GetLazy<RealtimeDataHandlers>(() => new RealtimeDataHandlers(this));
      _Settings = ApplicationExtensions.GetLazy<Settings>(SettingsGetter);
    }

    private Lazy<Profiles> _Profiles { get; }
    public Profiles Profiles => _Profiles.Value;

    private Lazy<RealtimeDataHandlers> _RealtimeDataHandlers { get; }
    public RealtimeDataHandlers RealtimeDataHandlers => _RealtimeDataHandlers.Value;

    private Lazy<Settings> _Settings { get; }
    public Settings Settings => _Settings.Value;
    /// <summary>
    /// Settings come from the first item of the "chartjs-settings" datastore; GetOrCreate and
    /// FirstOrCreate create the store and the item when they are absent.
    /// </summary>
    private Settings SettingsGetter() => new Settings(this, WEBSITE.Datastores.GetOrCreate("chartjs-settings").Items.FirstOrCreate());

  }
  public static class APIExtensions
  {

    static API? API = null;
    static readonly object APIInitializationLocker = new object();
    /// <summary>
    /// Double-checked lock: the unlocked check serves the common case, and the second check stops
    /// two threads from both building an API. The instance is held statically, so the website
    /// passed on the first call is the one it keeps.
    /// </summary>
    public static API ChartJsAPI(this iWebsite application)
    {
      if (API is not null) return API;

      lock (APIInitializationLocker)
      {
        if (API is not null) return API;

        return API = new API(application);
      }
    }

    /// <summary>
    /// The plugin is appended to the tab's contents and also returned, so the caller can keep it
    /// and call Invalidate later.
    /// </summary>
    public static ChartPlugin<TRequest> AddChart<TRequest>(this Selmelio.Sitepages.CMS.Views.ModelViews.Tab<TRequest> tab, Func<Selmelio.Module.ChartJs.Model.Chart> chartGetter) where TRequest : class, Selmelio.Sitepages.CMS.iWebsiteRequest
    {
      var chartPlugin = new ChartPlugin<TRequest>(tab, chartGetter);
      tab.Contents.Add(chartPlugin);

      return chartPlugin;
    }
  }
}
