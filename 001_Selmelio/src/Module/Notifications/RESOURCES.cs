/*
 * Holds the notification module's resource paths and the notification kinds, where None is -1,
 * below the real kinds.
 */
namespace Selmelio.Module.Notifications;

public static class RESOURCES
{
    public const string map_json = "/functions/modules/notifications/map.json";
    public const string Datastores_argylefox_notifications_label_json = "/functions/modules/notifications/datastores/argylefox-notifications-label.json";
}


public enum NotificationType
{
    None = -1,
    ApproveReject = 0,
    OK = 1,
}
