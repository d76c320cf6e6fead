/*
 * Holds the site paths to the logs module's map file and label datastore.
 */
namespace Selmelio.Module.Logs;

public static class RESOURCES
{
    public const string map_json = "/functions/modules/logs/map.json";
    public const string Datastores_argylefox_logs_label_json = "/functions/modules/logs/datastores/argylefox-logs-label.json";
}
