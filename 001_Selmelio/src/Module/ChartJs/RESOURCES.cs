/*
 * Holds site paths to the chart module's map file, its app script and the chart library scripts,
 * which are kept in two version folders, v321 and v371.
 */
namespace Selmelio.Module.ChartJs;

public static class RESOURCES
{
    public const string map_json = "/functions/modules/chartjs/map.json";
    public const string js_appChart_js = "/functions/modules/chartjs/js/appchart.js";
    public const string js_v321_chart_js = "/functions/modules/chartjs/js/v321/chart.js";
    public const string js_v321_chartjs_adapter_moment_js = "/functions/modules/chartjs/js/v321/chartjs-adapter-moment.js";
    public const string js_v321_chartjs_plugin_streaming_js = "/functions/modules/chartjs/js/v321/chartjs-plugin-streaming.js";
    /// <summary>
    /// Both folders hold chart.js, the moment adapter and the streaming plugin; v371 also adds a
    /// labels plugin and a modifications script.
    /// </summary>
    public const string js_v371_chart_js = "/functions/modules/chartjs/js/v371/chart.js";
    public const string js_v371_chartjs_adapter_moment_js = "/functions/modules/chartjs/js/v371/chartjs-adapter-moment.js";
    public const string js_v371_chartjs_plugin_labels_js = "/functions/modules/chartjs/js/v371/chartjs-plugin-labels.js";
    public const string js_v371_chartjs_plugin_streaming_js = "/functions/modules/chartjs/js/v371/chartjs-plugin-streaming.js";
    public const string js_v371_modifications_js = "/functions/modules/chartjs/js/v371/modifications.js";
}
