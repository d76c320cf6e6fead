/*
 * Checks two remote actions of the ChartJs module: the ordered list of chart scripts, read from
 * the main program, and the realtime-data action, read as a server-sent event stream. The stream
 * is read from the caller program, whose plugin supplies the handler.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// The chart scripts and the live chart data streams of the ChartJs module.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class ChartJsTests(PlcServerProgram program, StartedCaller started)
{
    [Fact]
    public async Task The_chart_dependencies_are_the_five_chart_scripts_in_their_order()
    {
        var answer = JObject.Parse(await program.Http.GetStringAsync("remote/?action=chart-js-dependencies"));

        // Assert.Equal on sequences compares item by item, so the order of the scripts is checked
        // too.
        Assert.Equal(new[] { "chart.js", "chartjs-adapter-moment.js", "chartjs-plugin-labels.js", "chartjs-plugin-streaming.js", "modifications.js" }
            .Select(s => "/remote/?action=resource-js&url=/functions/modules/chartjs/js/v371/" + s), answer["data"].Select(s => (string)s));
    }

    /// <summary>
    /// The handler ItemCounts is defined by the tests' own program (tests/BackOfficeCaller), a
    /// plugin of its site.
    /// </summary>
    [Fact]
    public async Task A_live_chart_stream_sends_the_data_of_the_plugin_handler_named_and_an_unknown_handler_answers_its_error()
    {
        var caller = started.Caller;
        // The URL ends with "hookname=" so that each request appends the handler's full name;
        // hookitemid is 7.
        var url = $"cms/?action=chart-js-realtime-data&sid={(await started.SignIn()).Sid}&hookitemid=7&hookname=";

        // ResponseHeadersRead returns as soon as the headers arrive, so the open event stream can
        // be read line by line instead of waiting for a body that may not end.
        using var stream = await caller.Http.GetAsync(url + "BackOfficeCaller.ItemCounts", HttpCompletionOption.ResponseHeadersRead);
        using var reader = new StreamReader(await stream.Content.ReadAsStreamAsync());
        // The 20-second WaitAsync bounds the wait for the first event.
        var line = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20));
        var unknown = JObject.Parse(await caller.Http.GetStringAsync(url + "BackOfficeCaller.NoSuchHandler"));

        Assert.Equal("text/event-stream", stream.Content.Headers.ContentType.MediaType);
        Assert.StartsWith("data: ", line);
        // Substring(6) drops the "data: " prefix, leaving a JSON array of points.
        var point = (JObject)JArray.Parse(line.Substring(6)).First();
        // The point's y value matches the hookitemid of 7 that was sent.
        Assert.Equal(("data", 0, 7.0), ((string)point["type"], (int)point["index"], (double)point["y"]));
        Assert.Equal("Realtime Chart data handler not found.", (string)unknown["message"]);
    }
}
