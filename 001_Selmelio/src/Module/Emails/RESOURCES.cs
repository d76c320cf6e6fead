/*
 * Holds the site paths to the email module's map file, its template label datastore and its HTML
 * email template.
 */
namespace Selmelio.Module.Emails;

public static class RESOURCES
{
    public const string map_json                       = "/functions/modules/emails/map.json";
    public const string Datastores_email_templates_label_json = "/functions/modules/emails/datastores/email-templates-label.json";
    public const string Templates_email_html           = "/functions/modules/emails/templates/email.html";
}
