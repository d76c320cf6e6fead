/*
 * Streams live chart data to browsers as server-sent events. A RealtimeDataHandler subclass
 * supplies data for time windows. Its timer fires every MsInterval milliseconds, asks Get for the
 * next window and pushes the result through RealtimeDataHandlerClients to every live Client.
 * Connecting a request starts the timer, and a tick with no live client stops it. The same handler
 * builds the initial Chart, whose x axis is a realtime scale carrying the handler.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.ChartJs.Model;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace Selmelio.Module.ChartJs
{
  /// <summary>
  /// Tracks the connected clients of one handler; Sync guards pruning so a rebuild of the bag
  /// cannot interleave with adds or reads.
  /// </summary>
  public class RealtimeDataHandlerClients
  {

    public ConcurrentBag<Client> All { get; } = new ConcurrentBag<Client>();
    private readonly object Sync = new object();
    private RealtimeDataHandler Handler { get; }
    public RealtimeDataHandlerClients(RealtimeDataHandler handler)
    {
      Handler = handler;
    }
    /// <summary>
    /// Holds the calling thread for the life of the stream. The client is registered before the
    /// timer is started so the first tick finds it and does not stop the timer. Wait then blocks
    /// until the client stops or times out, and the request is ended.
    /// </summary>
    internal void Connect(ArgyleFoxRequest req)
    {

      req.HttpContext.Response.ContentType = "text/event-stream";
      var client = new Client(req.WEBSITE, req.HttpContext);
      lock (Sync) All.Add(client);

      Handler.StartIfNecessary();
      client.Wait();
      req.End();
    }
    /// <summary>
    /// Same sequence as the other request type.
    /// </summary>
    public void Connect(WebsiteRequest req)
    {

      req.HttpContext.Response.ContentType = "text/event-stream";
      var client = new Client(req.WEBSITE, req.HttpContext);
      lock (Sync) All.Add(client);

      Handler.StartIfNecessary();
      client.Wait();
      req.End();
    }

    public bool Any()
    {
      lock (Sync) return All.Any(c => !c.IsStopped);
    }
    /// <summary>
    /// Each message is one event-stream frame: a "data: " line holding the JSON array, then a blank
    /// line. An empty array sends nothing.
    /// </summary>
    internal void Send(Client[] clients, RealtimeData[] data)
    {
      if (data.Length == 0)
        return;

      var dataString = "data: " + Newtonsoft.Json.JsonConvert.SerializeObject(data) + "\n\n";
      foreach (var client in clients)
        client.Send(dataString);
    }

    public void SendErrorMessage(string errorMessage)
    {
      if (!Get(out var clients))
        return;

      Send(clients, new RealtimeData[] { new RealtimeData.ErrorMessage { Message = errorMessage } });
    }

    /// <summary>
    /// Collects the clients not yet stopped and, if any were stopped, rebuilds the bag with only
    /// the live ones. With 3 clients and 1 stopped, the bag is cleared, refilled with 2, and true
    /// is returned. Returns false when none remain.
    /// </summary>
    internal bool Get(out Client[] clients)
    {
      lock (Sync)
      {
        clients = All.Where(c => !c.IsStopped).ToArray();
        if (clients.Length != All.Count)
        {
          All.Clear();
          foreach (var c in clients)
            All.Add(c);
        }
      }
      return clients.Length != 0;
    }
  }
  /// <summary>
  /// Base for the messages in a frame. The JSON "type" field is the Types member passed through
  /// ToName and lower-cased, which tells data apart from errors.
  /// </summary>
  public abstract class RealtimeData : iSerializable
  {
    [JsonIgnore]
    public Types Type { get; set; }

    [JsonProperty("type")]
    public string _Type => Type.ToName().ToLower();

    public class Data : RealtimeData
    {
      public Data() => Type = Types.Data;

      [JsonIgnore]
      public DateTime? DateTime { get; set; }

      [JsonProperty("index")]
      public int DataSetIndex { get; set; }

      /// <summary>
      /// Serialized as x; null when no DateTime is set.
      /// </summary>
      [JsonProperty("x")]
      public string? Label => DateTime?.ToUniversalDate(true);

      [JsonProperty("y")]
      public double Value { get; set; }

      /// <summary>
      /// A nullable with DefaultValueHandling.Ignore, so y2 is left out of the JSON when it is
      /// null.
      /// </summary>
      [JsonProperty("y2", DefaultValueHandling = DefaultValueHandling.Ignore)]
      public double? Y2 { get; set; }

    }

    public class ErrorMessage : RealtimeData
    {
      public ErrorMessage() => Type = Types.Error;

      [JsonProperty("message")]
      public string? Message { get; set; }

    }

    public enum Types
    {
      Data,
      Error
    }
  }
  /// <summary>
  /// Subclasses define how data for a window is fetched, plus timing and titles; the base runs the
  /// timer, tracks clients and builds the chart. Constructing one registers it in the API's handler
  /// registry under its type name and item id.
  /// </summary>
  public abstract class RealtimeDataHandler
  {
    public iWebsite WEBSITE { get; }
    private RealtimeDataHandlerClients Clients { get; }

    public int ItemId { get; }

    public abstract bool Get(DateTime from, DateTime to, out RealtimeData[] data, out string errorMessage);
    public abstract int MsInterval();
    public abstract int MsDelay();
    public abstract int MsDuration();
    public abstract string Title();
    public abstract string YTitle();

    public RealtimeDataHandler(iWebsite website, int itemId)
    {
      WEBSITE = website;
      ItemId = itemId;
      Clients = new RealtimeDataHandlerClients(this);
      // The timer reads MsInterval here, and nothing else sets its interval, so the interval stays
      // fixed for the handler's lifetime.
      Timer = TimerGetter();

      // Last marks the end of the most recently sent window; starting it MsDelay back puts the
      // first window that far in the past.
      Last = DateTime.Now.AddMilliseconds(-MsDelay());

      WEBSITE.ChartJsAPI().RealtimeDataHandlers.Add(this);
    }

    public string Name => RealtimeDataHandlers.GetName(GetType());

    private System.Timers.Timer Timer { get; }
    private System.Timers.Timer TimerGetter()
    {
      var timer = new System.Timers.Timer() { AutoReset = true, Enabled = false, Interval = MsInterval().ToDouble() };
      timer.Elapsed += Timer_Elapsed;

      return timer;
    }
    DateTime Last;
    /// <summary>
    /// Each tick covers the window right after Last, MsInterval long, but only once that window
    /// ended more than 5 seconds ago. With an interval of 1000 ms and Last at T, the window is T+1
    /// ms to T+1001 ms and Last becomes T+1000 ms, so the next window starts at T+1001 ms and
    /// windows do not overlap. A tick whose window is still too recent sends nothing and leaves
    /// Last alone.
    /// </summary>
    private void Timer_Elapsed(object? sender, EventArgs e)
    {

      // With no live client, the timer stops without fetching data.
      if (!Clients.Get(out var clients))
      {
        Stop();
        return;
      }

      var from = Last.AddMilliseconds(1);
      var to = from.AddMilliseconds(MsInterval());

      if (to < DateTime.Now.AddSeconds(-5))
      {
        Last = to.AddMilliseconds(-1);

        // A false result from Get drops the window, since Last has already moved past it.
        if (Get(from, to, out var data, out var _))
        {
          Clients.Send(clients, data);
        }
      }

      StopIfNecessary();
    }

    public void StartIfNecessary()
    {
      if (!Timer.Enabled)
        Start();
    }
    private void StopIfNecessary()
    {
      if (Timer.Enabled && !Clients.Any())
        Stop();
    }
    /// <summary>
    /// Restarting resets Last, so data resumes from MsDelay before now rather than from where the
    /// previous run stopped.
    /// </summary>
    private void Start()
    {
      Last = DateTime.Now.AddMilliseconds(-MsDelay());
      Timer.Start();
      OnStart();
    }
    private void Stop()
    {
      Timer.Stop();
      OnStop();
    }
    public virtual void OnStop() { }
    public virtual void OnStart() { }

    /// <summary>
    /// Starts the timer before handing off; Clients.Connect then blocks until this client's stream
    /// ends.
    /// </summary>
    internal void Connect(ArgyleFoxRequest req)
    {

      StartIfNecessary();
      Clients.Connect(req);
    }
    public void Connect(WebsiteRequest req)
    {

      StartIfNecessary();
      Clients.Connect(req);
    }

    /// <summary>
    /// Replaces any x scale with a realtime one, titled with XTitle, whose delay and duration come
    /// from the handler.
    /// </summary>
    public void AddTo(Chart chart)
    {
      chart.Options.Scales["x"] = new Scale()
      {
        Type = Scale.Types.realtime,
        Realtime = new ScaleRealtime(this) { DataHandler = this, Delay = MsDelay(), Duration = MsDuration() },
        Display = true,
        Title = new ScaleTitle() { Text = XTitle(), Color = "#009900", Display = true }
      };

    }
    /// <summary>
    /// Adds a chart plugin whose getter is GetChart, so the chart is built from the handler's
    /// current settings whenever the plugin calls its getter.
    /// </summary>
    public ChartPlugin<TRequest> AddTo<TRequest>(Tab<TRequest> tab) where TRequest : class, iWebsiteRequest
    {
      return tab.AddChart(GetChart);
    }

    public virtual string XTitle() => "Time";
    public virtual string DataSetTitle() => YTitle();
    public virtual Types ChartType() => Types.line;
    public virtual string? BorderColor() => "#ff3399";
    public virtual string BackgroundColor() => "pink";
    public virtual int? BorderWidth() => 2;
    public virtual double? LineTension() => 0.5;
    public virtual string YAxisKey() => "y";

    /// <summary>
    /// Name and item id together match the key the registry builds in GetOrCreate.
    /// </summary>
    public ScaleRealtimeHook ToHook()
    {
      return new ScaleRealtimeHook() { Name = Name, ItemId = ItemId };
    }

    /// <summary>
    /// The chart starts with empty labels and data; values arrive only through the event stream.
    /// </summary>
    public Chart GetChart()
    {
      var chart = Chart.Get(ChartType(), Title(), XTitle(), YTitle(), GetData());
      AddTo(chart);

      return chart;
    }

    public virtual Model.Data GetData()
    {
      return new Model.Data() { Labels = Array.Empty<string>(), DataSets = GetDataSets() };
    }
    public virtual DataSet[] GetDataSets()
    {
      return new DataSet[] {
        new DataSet(){
            Data = Array.Empty<double>(),
            BackgroundColor = BackgroundColor(),
            BorderColor = BorderColor(),
            Label = DataSetTitle(),
            BorderWidth = BorderWidth(),
            YAxisKey = YAxisKey(),
            Tension = LineTension()
        }
      };
    }

  }
}
