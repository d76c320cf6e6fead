/*
 * Holds site paths to the main module's client files: a map, a controller client script, images,
 * index and login page assets, SignalR client scripts and HTML templates. All paths sit under one
 * module folder. Apart from case, each constant name is built from the subfolder and file name,
 * with dots and dashes turned into underscores.
 */
namespace Selmelio.Module.SolriVan;

public static class RESOURCES
{
    public const string map_json = "/functions/modules/argylefox/map.json";
    public const string ControllerClient_controller_client_js = "/functions/modules/argylefox/controllerclient/controller-client.js";
    /// <summary>
    /// Two background images, original and production, sit beside the favicon and the logo.
    /// </summary>
    public const string Images_background_original_jpg = "/functions/modules/argylefox/images/background-original.jpg";
    public const string Images_background_production_jpg = "/functions/modules/argylefox/images/background-production.jpg";
    public const string Images_favicon_ico = "/functions/modules/argylefox/images/favicon.ico";
    public const string Images_logo_png = "/functions/modules/argylefox/images/logo.png";
    /// <summary>
    /// The index and login assets each include a jssx file alongside their CSS and PNG files.
    /// </summary>
    public const string Index_argylefox_black_png = "/functions/modules/argylefox/index/argylefox-black.png";
    public const string Index_argylefox_css = "/functions/modules/argylefox/index/argylefox.css";
    public const string Index_argylefox_jssx = "/functions/modules/argylefox/index/argylefox.jssx";
    public const string Index_argylefox_png = "/functions/modules/argylefox/index/argylefox.png";
    public const string Index_splash_css = "/functions/modules/argylefox/index/splash.css";
    /// <summary>
    /// Three SignalR client scripts are listed: two with version numbers in their names (one of
    /// them minified) and one without.
    /// </summary>
    public const string js_jquery_signalR_2_2_2_js = "/functions/modules/argylefox/js/jquery.signalr-2.2.2.js";
    public const string js_jquery_signalR_2_4_2_min_js = "/functions/modules/argylefox/js/jquery.signalr-2.4.2.min.js";
    public const string js_jquery_signalr_js = "/functions/modules/argylefox/js/jquery.signalr.js";
    /// <summary>
    /// The login folder has its own background and logos in plain and black variants.
    /// </summary>
    public const string Login_background_jpg = "/functions/modules/argylefox/login/background.jpg";
    public const string Login_login_css = "/functions/modules/argylefox/login/login.css";
    public const string Login_login_jssx = "/functions/modules/argylefox/login/login.jssx";
    public const string Login_logo_black_png = "/functions/modules/argylefox/login/logo-black.png";
    public const string Login_logo_png = "/functions/modules/argylefox/login/logo.png";
    /// <summary>
    /// The app plugin container template comes in five forms: plain, serializable, table, tabs and
    /// 2a.
    /// </summary>
    public const string Templates_app_plugin_container_serializable_html = "/functions/modules/argylefox/templates/app-plugin-container-serializable.html";
    public const string Templates_app_plugin_container_table_html = "/functions/modules/argylefox/templates/app-plugin-container-table.html";
    public const string Templates_app_plugin_container_tabs_html = "/functions/modules/argylefox/templates/app-plugin-container-tabs.html";
    public const string Templates_app_plugin_container_html = "/functions/modules/argylefox/templates/app-plugin-container.html";
    public const string Templates_app_plugin_container2a_html = "/functions/modules/argylefox/templates/app-plugin-container2a.html";
    /// <summary>
    /// cmsapp.js.html ends in html, so it sits with the other HTML templates despite the js in its
    /// name.
    /// </summary>
    public const string Templates_cmsapp_js_html = "/functions/modules/argylefox/templates/cmsapp.js.html";
    /// <summary>
    /// Attachment fields use two templates, one for the field and one for an item.
    /// </summary>
    public const string Templates_field_attach_html = "/functions/modules/argylefox/templates/field.attach.html";
    public const string Templates_field_attach_item_html = "/functions/modules/argylefox/templates/field.attach.item.html";
    /// <summary>
    /// File upload has a main template and a thank-you template.
    /// </summary>
    public const string Templates_folder_file_upload_html = "/functions/modules/argylefox/templates/folder.file.upload.html";
    public const string Templates_folder_file_upload_thankyou_html = "/functions/modules/argylefox/templates/folder.file.upload.thankyou.html";
    public const string Templates_index_html = "/functions/modules/argylefox/templates/index.html";
    public const string Templates_login_html = "/functions/modules/argylefox/templates/login.html";
    public const string Templates_master_template_html = "/functions/modules/argylefox/templates/master.template.html";
    public const string Templates_overlay_importspid_html = "/functions/modules/argylefox/templates/overlay.importspid.html";
    public const string Templates_page_layout_library_html = "/functions/modules/argylefox/templates/page-layout-library.html";
    public const string Templates_page_layout_html = "/functions/modules/argylefox/templates/page-layout.html";
    /// <summary>
    /// The password templates cover an email, a form, a page and a reset page; the constant for the
    /// reset file keeps a capital R, although its path is lowercase.
    /// </summary>
    public const string Templates_password_email_html = "/functions/modules/argylefox/templates/password.email.html";
    public const string Templates_password_form_html = "/functions/modules/argylefox/templates/password.form.html";
    public const string Templates_password_html = "/functions/modules/argylefox/templates/password.html";
    public const string Templates_passwordReset_html = "/functions/modules/argylefox/templates/passwordreset.html";
    public const string Templates_staticpage_html = "/functions/modules/argylefox/templates/staticpage.html";
    public const string Templates_template_item_html = "/functions/modules/argylefox/templates/template.item.html";
    /// <summary>
    /// urlrewrite.config is the only template here that is not an HTML file.
    /// </summary>
    public const string Templates_urlrewrite_config = "/functions/modules/argylefox/templates/urlrewrite.config";
    public const string Templates_userlogininfo_html = "/functions/modules/argylefox/templates/userlogininfo.html";
}
