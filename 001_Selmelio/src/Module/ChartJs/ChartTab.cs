/*
 * Two abstract tab bases, one for plugin views and one for request-typed tabs. Each binds to a
 * realtime data handler keyed by the tab's item id and, when configured, adds that handler's chart
 * to itself.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.ChartJs
{
  public abstract class PluginViewChartTab<TDataHandler> : PluginViewTab where TDataHandler : RealtimeDataHandler
  {

    public int ItemId { get; }
    public TDataHandler? DataHandler { get; }

    public PluginViewChartTab(PluginViewInstance instance, int itemId, string name, string label)
      : base(instance, name, label)
    {
      ItemId = itemId;
      // DataHandler stays null when the registry can neither find nor create a handler of this
      // type, and Configure then adds nothing.
      if (WEBSITE.ChartJsAPI().RealtimeDataHandlers.GetOrCreate<TDataHandler>(itemId, out var dataHandler))
        DataHandler = dataHandler;
    }

    public override void Configure()
    {
      var dataHandler = DataHandler as RealtimeDataHandler;
      if (dataHandler is null)
        return;

      dataHandler.AddTo(this);
    }
  }

  public abstract class ChartTab<TRequest, TDataHandler> : Tab<TRequest> where TRequest : class, iWebsiteRequest where TDataHandler : RealtimeDataHandler
  {
    public int ItemId { get; }
    public TDataHandler? DataHandler { get; }

    public ChartTab(Instance<TRequest> instance, int itemId, string name, string label) : base(instance, name, label)
    {
      ItemId = itemId;
      // Same lookup as the plugin-view variant; a failed lookup leaves the tab without a chart.
      if (WEBSITE.ChartJsAPI().RealtimeDataHandlers.GetOrCreate<TDataHandler>(itemId, out var dataHandler))
        DataHandler = dataHandler;
    }

    public override void Configure()
    {
      var dataHandler = DataHandler as RealtimeDataHandler;
      if (dataHandler is null)
        return;

      dataHandler.AddTo(this);
    }
  }



}
