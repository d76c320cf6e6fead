/*
 * Wires the CMS back end into the website's hook system: one Hooks instance registers, through
 * attributes, its startup work, editor builders, datastore update hooks and a long set of named
 * request handlers. Most handlers read their inputs from the request (Spid, Id, query values via
 * Q/QInt, posted values via P/PInt) and resolve a datastore item, and often a field on it. They
 * then either write a result into req["data"] or req["result"] or stop early with SetErrorMessage.
 * Item handlers mostly keep one order: find the item, GetOrCreate the field, then check the
 * field's type. Browsing, folder creation, folder uploads, folder search and file trashing all
 * pass their path through IsFolderAvailableForBrowsing before touching the file system.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Images;
using Selmelio.Module.Logs;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Module.SolriVan
{
  /// <summary>
  /// Declares that this class emits the "edit-settings" hook with an Editor argument; OnSettings
  /// triggers it so other handlers can add tabs to the settings editor.
  /// </summary>
  [HookEmitter("edit-settings", typeof(Editor))]
  public class Hooks : WebsiteHooks
  {
    /// <summary>
    /// Action name shared with the ArgyleFoxRequest attribute on OnDatastoreEditAction, so callers
    /// can reference it without repeating the string.
    /// </summary>
    internal const string DatastoreEditAction = "af-datastore-edit";
    /// <summary>
    /// Action name bound to OnEditDatastoreProperties.
    /// </summary>
    internal const string EditDatastoreProperties = "af-datastore-window-color";

    /// <summary>
    /// Public names that match the WebsiteRequest attributes of the login page handlers below, so
    /// other code can build URLs for the login CSS, JS, logo and favicon.
    /// </summary>
    public const string LoginPageCssAction = "cms-login-page-css";
    public const string LoginPageJsAction = "cms-login-page-js";
    public const string LoginPageLogoAction = "cms-login-page-logo";
    public const string LoginPageFavIconAction = "cms-login-page-favicon";

    /// <summary>
    /// Shared reply for copy, disable, enable, update-read-only and upload-create, which only
    /// return this error.
    /// </summary>
    private const string DeprecatedMessage = "This feature has been deprecated.";

    /// <summary>
    /// The same two background image paths that OnArgyleFoxBackground chooses between.
    /// </summary>
    private static readonly string[] Backgrounds = new string[]
    {
      "/functions/modules/argylefox/images/background-production.jpg",
      "/functions/modules/argylefox/images/background-original.jpg"
    };

    /// <summary>
    /// Evaluated on every access, so each use calls WEBSITE.ArgyleFoxAPI() again instead of holding
    /// a cached instance.
    /// </summary>
    private ArgyleFox API {  get => WEBSITE.ArgyleFoxAPI(); }

    public Hooks(iWebsite website) : base(website) { }

    /// <summary>
    ///   This Hook is triggered when the website initializes
    /// </summary>

    [OnStartup]
    public async Task onWebsiteInitialize()
    {
      // Startup runs in this fixed order: role types, the super admin security role, request hook
      // wiring, slider startup (awaited), the default table row limit, then editor providers.
      API.Roles.CreateNewTypes();

      API.Settings.AddSecurityRole<SuperAdminRole>();

      ArgyleFoxRequest.Hooks.WireUp();

      await API.Sliders.OnStartup();

      // The same call runs again from the cms-settings update hook, so a change to the settings
      // item re-applies the row limit without a restart.
      API.Settings.SetTableDefaultMaximumRows();

      API.EditorProviders.Start();
    }

    [Hook("cms-slider")]

    public void onCmsSlider(Slider slider)
    {
      // Each call adds one management button to the admin slider; the four calls give four buttons
      // in this order.
      slider.AdminSettings.Buttons.AddManagementButton("Users Manager", "user-groups-manager", "system-users-label", "users");
      slider.AdminSettings.Buttons.AddManagementButton("Diagnostics", "webconfig-manager", "web-config-redirects-label", "code");
      slider.AdminSettings.Buttons.AddManagementButton("Datastores Manager", "datastores-manager", "spids-label", "table");
      slider.AdminSettings.Buttons.AddManagementButton("Control Panels Manager", "control-panels-manager", "system-slider-groups-label", "sliders");
    }

    [Editor("spids")]
    public void OnDatastore(Editor editor)
    {
      // Only an existing datastore adds itself to the editor; an unknown Id leaves the editor
      // unchanged.
      if (WEBSITE.Datastores.Get(editor.Id, out var item))
      {
        item.AddTo(editor);
      }
    }

    [Editor("system-roles")]
    public void OnRole(Editor editor)
    {
      // A missing role gives null and the null-conditional call skips OnEdit, leaving the editor
      // untouched.
      API.Roles.Get(editor.Id)?.OnEdit(editor);
    }

    [Editor("system-users")]
    public void OnUser(Editor editor)
    {
      if (API.Users.Get(editor.Id, out var user))
      {
        user.AddTo(editor);
      }
    }

    [Editor("cms-settings")]
    public async Task OnSettings(Editor editor)
    {
      // Core settings go in first, then the awaited hook lets other modules add their own tabs, so
      // the renumbering below covers every tab they added.
      API.Settings.AddTo(editor);

      await WEBSITE.HOOKS.Trigger("edit-settings", editor);

      int i = 0;

      // Renumbers tabs alphabetically by Name from zero; for tabs "Security", "General" and
      // "Advanced" the result is Advanced=0, General=1, Security=2.
      foreach (EditorTab tab in editor.Tabs.All.OrderBy(x => x.Name))
      {
        tab.Index = i;

        i++;
      }
    }

    [Hook("edit")]
    public void onEdit(Editor editor)
    {
      // Any Spid ending in "-label" stops here, so neither the module editors nor the History tab
      // are applied to it.
      if (editor.Spid.EndsWith("-label")) // system label datastores are not editable
        return;

      // Custom editors for datastores with the same Spid when initialized by module
      if (Models.ByDatastore.TryGetValue(editor.Spid, out var ofItems))
      {
        ofItems.OnEdit(editor);
      }

      if (API.Settings.IsHistoryTabEnabled)
      {
        var tab = editor.Tabs.GetOrCreate("History");

        // Index 9999 is far above the small sequential indexes such as the ones OnSettings assigns
        // from zero.
        tab.Index = 9999;

        // The history manager field is bound to the same Spid and Id as the item being edited.
        tab.AddFields(editor.Spid, editor.Id, new ManagementField("historymanager", "datastore-item-manager"));
      }
    }

    #region Standard ArgyleFox Requests

    // ===================================================
    // DataJS

    [ArgyleFoxRequest("argylefox-data-js")]
    public async Task DataJs(ArgyleFoxRequest req)
    {
      // Builds the data for this request and sends it back as a downloadable JavaScript file named
      // argylefox-data.js.
      var data = await ArgyleFoxData.Get(req);

      req.DownloadText(data.ToJS(), "application/javascript", "argylefox-data.js");
    }

    // ===================================================
    // ArgyleFox

    [WebsiteRequest("argylefox-js")]
    public void Js(WebsiteRequest req)
    {
      req.BinaryWrite("application/javascript", WEBSITE.RESOURCES.Binary("/functions/modules/argylefox/index/argylefox.jssx"));
    }

    /// <summary>
    /// Static, so one override is shared by every Hooks instance in the process; the delegate is
    /// invoked anew on each CSS request instead of being cached.
    /// </summary>
    public static Func<string> CssOverride { get; set; }

    [WebsiteRequest("argylefox-css")]
    public void Css(WebsiteRequest req)
    {
      req.HttpContext.Response.ContentType = "text/css";

      // When an override is set its output replaces the bundled stylesheet completely; nothing
      // from the file is appended.
      if (CssOverride != null)
      {
        req.HttpContext.Response.Write(CssOverride());
      }
      else
      {
        req.HttpContext.Response.Write(WEBSITE.RESOURCES.Text("/functions/modules/argylefox/index/argylefox.css"));
      }
      req.End();
    }

    [WebsiteRequest("argylefox-logo")]
    public void Logo(WebsiteRequest req)
    {
      // A missing theme falls back to "Light"; only the exact, case-sensitive value "Dark" selects
      // argylefox.png, and every other value gets the black logo.
      var logoTheme = req.QueryString.Get("theme").OrDefault("Light");

      if (logoTheme == "Dark")
      {
        req.BinaryWrite("image/png", WEBSITE.RESOURCES.Binary("/functions/modules/argylefox/index/argylefox.png"));
      }
      else
      {
        req.BinaryWrite("image/png", WEBSITE.RESOURCES.Binary("/functions/modules/argylefox/index/argylefox-black.png"));
      }
    }

    // ===================================================
    // ArgyleFox I/O - My Profile

    [ArgyleFoxRequest("argylefox-my-profile")]
    public void OnMyProfile(ArgyleFoxRequest req)
    {
      // Fewer than two posted values (none or just one) counts as a first visit: the user's
      // current profile is loaded as the input form and sent back to be filled in.
      if (req.Post.Count < 2) // If no input was received, 
      {
        req.Input = req.Session.User.GetMyProfileInput();

        req.RequestInput(); // Ask the user for input

        return;
      }

      // On the second round the posted values are handed to the user object; if it rejects them,
      // its error message is returned and no toast is added.
      if (!req.Session.User.ReceiveMyProfileInput(req, out string error))
      {
        req.SetErrorMessage(error);

        return;
      }

      req.AddToastResponse("Your profile was updated successfully");
    }

    // ===================================================
    // Other Users

    [ArgyleFoxRequest("argylefox-other-users")]
    public void OnOtherUsers(ArgyleFoxRequest req)
    {
    }

    // ===================================================
    // Slider

    [ArgyleFoxRequest("argylefox-slider")]
    public async Task Slider(ArgyleFoxRequest req)
    {
      Slider slider = await API.Sliders.Get();

      // The slider is serialised for the current session user.
      req["data"] = slider.ToSerializable(req.Session.User);
    }

    #endregion

    #region CMS Requests

    [ArgyleFoxRequest("cms-logout")]
    public void CmsLogOut(ArgyleFoxRequest req)
    {
      // The sign-out is logged before the session is ended, so the log entry is written while the
      // request still belongs to a session.
      WEBSITE.LogsAPI().Logs.Add(new Log.Options()
      {
        PastTenseActionWord = "Signed Out from Argyle Fox"
      });

      API.Users.Sessions.Logout(req);

      // After logout the browser is sent to the CMS login page.
      req.HttpContext.Response.Redirect("/cms/login/");
    }

    [ArgyleFoxRequest("cms-settings-id")]
    public void CmsSettingsId(ArgyleFoxRequest req)
    {
      req["data"] = API.Settings.Id;
    }

    #endregion

    #region Datastore Item Requests

    [ArgyleFoxRequest("datastoreitem-permissions-item")]
    public void ItemPermissions(ArgyleFoxRequest req)
    {
      // GetOrCreate means asking for an item with no stored permissions still returns a permission
      // record instead of an error.
      req["data"] = API.Permissions.GetOrCreate(req.Spid, req.Id).ToSerializable();
    }

    [ArgyleFoxRequest("edit-get")]
    public async Task Edit(ArgyleFoxRequest req)
    {
      // Checks run from cheapest to most specific: an empty Spid, then a missing item, then the
      // user's permission on that item; each failure ends the request with its own message.
      if (req.Spid.IsEmpty())
      {
        req.SetErrorMessage("Invalid request.");
        return;
      }

      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");
        return;
      }

      if (!req.Session.User.IsPermittedTo(item))
      {
        req.SetErrorMessage("The Security permissions on this item do not allow you to edit it.");
        return;
      }

      // The "refresh" query integer becomes a bool for ToEditor, for example refresh=1 is true and
      // a missing value is passed as whatever QInt returns for it.
      var editor = await item.ToEditor(req, req.QInt("refresh").ToBool());

      req["data"] = editor.ToSerializable();
    }

    #endregion

    #region First Run Requests

    [ArgyleFoxRequest("first-run")]
    public void FirstRun(ArgyleFoxRequest req)
    {
      // Creates the first-run routine for this website and triggers it each time the request is
      // made; the reply only confirms that it was triggered.
      var firstRun = new FirstRun(WEBSITE);

      firstRun.Trigger();

      req["triggered"] = true;
    }

    #endregion

    // ===================================================
    // Main Backend Authentication Requests
    // When User Clicks Sign In 

    [WebsiteRequest("backend-authenticate")]

    public void OnAuthenticate(WebsiteRequest req)
    {
      req["data"] = API.Users.Authenticate(req, req.P("email").Trim().ToLower(), req.P("password").FromBase64());
    }

    [WebsiteRequest("argylefox")]

    public async Task OnArgyleFox(WebsiteRequest websiteRequest)
    {
      // Wraps the plain website request in an ArgyleFoxRequest so session authorisation can be
      // checked before any HTML is built.
      var req = new ArgyleFoxRequest(websiteRequest.HttpContext, WEBSITE);

      // The two refusals write different texts, "not authorized" when the request is not
      // authorised and "not authorized2" when the index HTML could not be built.
      if (!req.IsAuthorized)
      {
        await req.HttpContext.Response.WriteAsync("not authorized");

        return;
      }

      if (!API.Index.ToHtml(req, out var html))
      {
        await req.HttpContext.Response.WriteAsync("not authorized2");

        return;
      }

      // Click-jack protection and the content type are set only on the success path, after the
      // HTML exists.
      req.PreventIframeClickJack();

      req.HttpContext.Response.ContentType = "text/html";

      await req.HttpContext.Response.WriteAsync(html);

      // End is called only after the page has been written; the refusal branches return without
      // calling it.
      websiteRequest.End();
    }

    [WebsiteRequest("argylefox-background")]

    public void OnArgyleFoxBackground(WebsiteRequest req)
    {
      // Classic Blue uses the original background;
      var selectedTheme = req.QueryString.Get("theme");
      // Only the Classic Blue theme name gets the original background; a missing or any other
      // theme gets the production image.
      if (selectedTheme == UIThemes.ClassicBlue.ToName())
      {
        WEBSITE.RESOURCES.Send(req, "/functions/modules/argylefox/images/background-original.jpg");
      }
      else
      {
        WEBSITE.RESOURCES.Send(req, "/functions/modules/argylefox/images/background-production.jpg");
      }
    }

    [WebsiteRequest("argylefox-login-background")]

    public void OnArgyleFoxLoginBackground(WebsiteRequest req)
    {
      WEBSITE.RESOURCES.Send(req, "/functions/modules/argylefox/login/background.jpg");
    }

    [WebsiteRequest("argylefox-forgot-password")]

    public void OnForgotPassword(WebsiteRequest req)
    {
      // An unknown email does nothing and the reply is the same as for a known one.
      if (API.Users.GetByEmail(req.P("username"), out var user))
      {
        user.Password.Reset.Request(req);
      }
    }

    [WebsiteRequest("argylefox-password-reset-request-validate")]

    public void OnPasswordResetRequestValidate(WebsiteRequest req)
    {
      // The result starts as false so every early return reports failure; it becomes true only
      // after the user and the code both check out.
      req["result"] = false;

      var username = req.P("username");

      if (!API.Users.GetByEmail(username, out var user))
      {
        req.SetErrorMessage("Could not find user: " + username);

        return;
      }

      var code = req.P("code");

      // The code is only validated here; nothing is changed, so this request can be used to check
      // a reset code before asking for the new password.
      if (!user.Password.Reset.IsValid(code))
      {
        req.SetErrorMessage("Code is not valid");

        return;
      }

      req["result"] = true;
    }

    [WebsiteRequest("argylefox-password-reset")]

    public void OnPasswordReset(WebsiteRequest req)
    {
      // Repeats the user and code checks of the validate request, because the reset must not rely
      // on an earlier validation having taken place.
      req["result"] = false;

      var username = req.P("username");

      if (!API.Users.GetByEmail(username, out var user))
      {
        req.SetErrorMessage("Could not find user: " + username);

        return;
      }

      var code = req.P("code");

      if (!user.Password.Reset.IsValid(code))
      {
        req.SetErrorMessage("Code is not valid");

        return;
      }

      var pass = req.P("password");

      if (pass.IsEmpty())
      {
        req.SetErrorMessage("No password was received");

        return;
      }

      // Seven characters is the minimum: a six-character password is refused, a seven-character
      // one is accepted.
      if (pass.Length < 7)
      {
        req.SetErrorMessage("The password you entered is too short.  It must be at least 7 characters long");

        return;
      }

      // The same value is passed as both password and confirmation, since this request receives
      // the password only once.
      user.Password.Reset.Change(code, pass, pass);

      req["result"] = true;
    }

    [WebsiteRequest("cms-login-page")]

    public void OnLoginPage(WebsiteRequest req)
    {
      // The login page gets the same click-jack protection as the main index page.
      req.PreventIframeClickJack();

      req.HttpContext.Response.ContentType = "text/html";

      req.HttpContext.Response.Write(API.GetLoginPage());

      req.End();
    }

    [WebsiteRequest("cms-login-page-css")]

    public void OnLoginPageCss(WebsiteRequest req)
    {
      req.HttpContext.Response.ContentType = "text/css";

      req.HttpContext.Response.Write(API.GetLoginCss());

      req.End();
    }

    [WebsiteRequest("cms-login-page-js")]

    public void OnLoginPageJs(WebsiteRequest req)
    {
      req.HttpContext.Response.ContentType = "application/javascript";

      req.HttpContext.Response.Write(API.GetLoginJs());

      req.End();
    }

    [WebsiteRequest("cms-login-page-logo")]

    public void OnLoginPageLogo(WebsiteRequest req)
    {
      // The logo bytes come from API.GetLoginLogo and are always sent as PNG.
      req.BinaryWrite("image/png", API.GetLoginLogo());
    }

    [WebsiteRequest("cms-login-page-favicon")]

    public void OnLoginPageFavIcon(WebsiteRequest req)
    {
      // The favicon bytes are sent with the "image/ico" content type.
      req.BinaryWrite("image/ico", API.GetFavIcon());
    }

    [WebsiteRequest("argylefox-index-splash-css")]
    public void OnSplashCss(WebsiteRequest req)
    {
      req.HttpContext.Response.ContentType = "text/css";

      req.HttpContext.Response.Write(WEBSITE.RESOURCES.Text("/functions/modules/argylefox/index/splash.css"));

      req.End();
    }

    // ===================================================
    // Logout Request

    [ArgyleFoxRequest("cms-logout")]

    public void OnLogout(ArgyleFoxRequest req)
    {
      // Handles the same "cms-logout" action name as CmsLogOut above; this one calls API.Logout
      // and writes no log entry or redirect of its own.
      API.Logout(req);
    }

    // ===================================================
    // Attach Request

    [ArgyleFoxRequest("attach-file")]

    public void AttachFile(ArgyleFoxRequest req)
    {
      // The query values are copied into the request's reply fields as type, field and filename
      // (from "url") before the file attacher reads the request.
      req["type"] = req.Q("type");
      req["field"] = req.Q("field");
      req["filename"] = req.Q("url");
      new WebsiteFileAttacher(WEBSITE).spAttachFile(req);
    }

    [ArgyleFoxRequest("attach-overlay")]

    public void AttachOverlay(ArgyleFoxRequest req)
    {
      // Returns the attach field data for the item's named field and type without changing
      // anything.
      req["data"] = new WebsiteFileAttacher(WEBSITE).spGetAttachField(req.Spid, req.Id, req.Q("field"), req.Q("type"));
    }

    [ArgyleFoxRequest("attach-upload")]

    public void AttachUpload(ArgyleFoxRequest req)
    {
      // The upload is received and attached to the item's named field by the file attacher, which
      // gets the Spid, Id, field and type explicitly.
      new WebsiteFileAttacher(WEBSITE).spAttachReceiveUpload(req, req.Spid, req.Id, req.Q("field"), req.Q("type"));
    }

    // ===================================================
    // Connector Request

    [ArgyleFoxRequest("connector")]

    public void Connector(ArgyleFoxRequest req)
    {
      // Connector output is added straight onto the request by the API's connector.
      API.Connector.AddTo(req);
    }

    // ===================================================
    // Copy Request

    [ArgyleFoxRequest("copy")]

    public void Copy(ArgyleFoxRequest req)
    {
      req.SetErrorMessage(DeprecatedMessage);
    }

    // ===================================================
    // Delete Request

    [ArgyleFoxRequest("delete")]

    public void Delete(ArgyleFoxRequest req)
    {
      // The session user performs the delete, so the user object decides both permission and
      // outcome; on failure both an error message and result=false are returned.
      if (!req.Session.User.DeleteDatastoreItem(req.Spid, req.Id, out var error))
      {
        req.SetErrorMessage(error);

        req["result"] = false;

        return;
      }

      req["result"] = true;
    }

    [ArgyleFoxRequest("disable")]

    public void Disable(ArgyleFoxRequest req)
    {
      req.SetErrorMessage(DeprecatedMessage);
    }

    [ArgyleFoxRequest("edit-field-css")]

    public void EditFieldCss(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");
        return;
      }

      // Starts empty so a field that cannot be resolved still yields an empty CSS response instead
      // of an error.
      string html = string.Empty;

      var fields = item.Fields();

      // GetOrCreate may create the field entry; its failure message is discarded here and the
      // response stays empty.
      if (fields.GetOrCreate(req.Q("field"), out var field, out _))
      {
        html = field.HtmlEditorCss();
      }

      req.HttpContext.Response.ContentType = "text/css";

      req.HttpContext.Response.Write(html);

      req.End();
    }

    [ArgyleFoxRequest("edit-get-spid-id")]

    public void EditGetSpidId(ArgyleFoxRequest req)
    {
      // A null datastore leaves req.Id unchanged; a found one replaces it with the datastore's own
      // Id.
      var d = WEBSITE.Datastores.Get(req.Spid);

      if (d != null)
      {
        req.Id = d.Id;
      }
    }

    // ===================================================
    // Enable Request

    [ArgyleFoxRequest("enable")]

    public void Emable(ArgyleFoxRequest req)
    {
      req.SetErrorMessage(DeprecatedMessage);
    }

    // ===================================================
    // Field Request

    [ArgyleFoxRequest("field")]

    public void Field(ArgyleFoxRequest req)
    {
      // Field lookup goes through the website in one call, which returns either the field or an
      // error message.
      if (!WEBSITE.Field(req.Spid, req.Id, req.Q("field"), out var field, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      req["data"] = field.ToSerializable();
    }

    [ArgyleFoxRequest("field-pin-update")]
    public void FieldPinUpdate(ArgyleFoxRequest req)
    {
      // Pin coordinates come in as query integers and are stored as strings in the two fields
      // named by xfield and yfield.
      var x = req.QInt("x");
      var y = req.QInt("y");

      var xField = req.Q("xfield");
      var yField = req.Q("yfield");

      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      // Both coordinates go into one Update call; with xfield="left", x=120, yfield="top", y=45
      // the item gets left="120" and top="45". If xfield and yfield name the same field the y
      // value overwrites the x value.
      var updates = new Dictionary<string, string>();

      updates[xField] = x.ToString();
      updates[yField] = y.ToString();

      item.Update(updates);
    }

    #region File Browser Requests

    private bool IsFolderAvailableForBrowsing(string folder, out string errorMessage)
    {
      // A folder is allowed only if it begins with "/files/public-files" and has no ".." segment;
      // the reason returned is the same for both cases.
      if (!folder.StartsWith("/files/public-files") || HasParentSegment(folder))
      {
        errorMessage = "That folder is not available for browsing.";

        return false;
      }

      errorMessage = null;

      return true;
    }

    /// <summary>
    /// Backslashes become slashes before splitting, so "/files/public-files\..\x" gives the
    /// segments "", "files", "public-files", "..", "x" and returns true; a segment of " .. " also
    /// matches because it is trimmed.
    /// </summary>
    private static bool HasParentSegment(string path)
    {
      return path.Replace('\\', '/').Split('/').Any(segment => segment.Trim() == "..");
    }

    [ArgyleFoxRequest("file-browser-folder")]

    // ===================================================
    // File Browser Open Folder

    public void FileBrowserFolder(ArgyleFoxRequest req)
    {
      string rootfolder = req.Q("folder");

      // The days value is passed to the file browser unchanged; the folder search below passes 0.
      var days = req.QInt("days");

      if (!IsFolderAvailableForBrowsing(rootfolder, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      var browser = new WebsiteFileBrowser(WEBSITE, rootfolder, days);

      req["data"] = browser.ToSerializable();
    }

    [ArgyleFoxRequest("file-browser-folder-create")]

    public void FileBrowserFolderCreate(ArgyleFoxRequest req)
    {
      // Only the parent folder is checked; the new name is slugged with ToSlug before being joined
      // to it.
      var rootfolder = req.Q("rootfolder");

      if (!IsFolderAvailableForBrowsing(rootfolder, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      var name = req.Q("name");

      // An empty name means the form has not been filled yet, so the request asks for a folder
      // name and returns; the second round carries the name.
      if (name.IsEmpty())
      {
        req.Input.Title = "Create a new Folder in " + rootfolder;

        req.Input.AddField("Folder Name", InputFieldTypes.TextBox, "name");

        req.RequestInput();

        return;
      }

      // The parent folder and the slugged name are joined with a single slash, and the resulting
      // path is returned as data.
      var path = rootfolder + "/" + name.ToSlug();

      WEBSITE.FILESYSTEM.createFolder(path);

      req["data"] = path;
    }

    #endregion

    [ArgyleFoxRequest("field-upload-input")]
    public void OnFieldUpload(ArgyleFoxRequest req)
    {
      // Only builds the upload form; the file itself arrives later through "field-upload".
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      var field = req.Q("field");

      if (field.IsEmpty())
      {
        req.SetErrorMessage("Field not found");

        return;
      }

      var fields = item.Fields();

      // The field must resolve before the form is built, because its label becomes the upload
      // field's caption.
      if (!fields.GetOrCreate(field, out var dsField, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      var input = new Input()
      {
        Title = "Upload a file"
      };

      // The upload field is named "file1", the same name OnFieldUploadUpload reads.
      input.AddUploadField(dsField.Label, "file1");

      req["data"] = input;
    }

    [ArgyleFoxRequest("field-upload")]
    public async Task OnFieldUploadUpload(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      var field = req.Q("field");

      if (field.IsEmpty())
      {
        req.SetErrorMessage("Field not found");

        return;
      }

      // Files go into a folder named after the item's datastore, e.g. Spid "news" stores under
      // /files/public-files/news.
      if (!req.TryGetUpload(Input.Types.Multipart, "file1", "/files/public-files/" + item.Spid, out var upload, out string errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // The item field is set to the uploaded file's public path; the returned result converts to
      // false on failure and carries the error message.
      var result = await item.UpdateFrom(req, field, upload.PublicPath);

      if (!result)
      {
        req.SetErrorMessage(result.ErrorMessage);

        return;
      }

      // The public path is returned so the client can show or link the new file.
      req["data"] = upload.PublicPath;
    }

    #region File Browser File Upload

    // ===================================================
    // File Browser Upload Input

    [ArgyleFoxRequest("file-browser-upload-input")]
    public void FileBrowserUpload2(ArgyleFoxRequest req)
    {
      // The "url" query value is the target folder; it is checked the same way as in the upload
      // request that follows.
      var folder = req.Q("url");

      if (!IsFolderAvailableForBrowsing(folder, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      var input = new Input()
      {
        Title = "Upload a file to " + folder
      };

      input.AddUploadField("Select File to Upload", "file1");

      req["data"] = input;
    }

    // ===================================================
    // File Browser Upload File

    [ArgyleFoxRequest("file-browser-upload")]

    public void FileBrowserUpload2Upload(ArgyleFoxRequest req)
    {
      var folder = req.Q("url");

      if (!IsFolderAvailableForBrowsing(folder, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // The upload is written into the checked folder under the form field "file1", and its public
      // path is returned.
      if (!req.TryGetUpload(Input.Types.Multipart, "file1", folder, out var upload, out errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      req["data"] = upload.PublicPath;
    }

    // ===================================================
    // Folder Search

    [ArgyleFoxRequest("file-browser-folder-search")]

    public void FileBrowserFolderSearch(ArgyleFoxRequest req)
    {
      // Unlike the other browser requests, the folder and search text are read from posted values.
      var folder = req.P("folder");

      if (!IsFolderAvailableForBrowsing(folder, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // Zero is passed as the days value for searching.
      var browser = new WebsiteFileBrowser(WEBSITE, folder, 0);

      req["data"] = browser.Search(req.P("search"));
    }

    #endregion

    #region Folder Requests

    [ArgyleFoxRequest("folders-create")]

    public void FoldersCreate(ArgyleFoxRequest req)
    {
      // The parent folder is echoed back in the reply before the path checks run.
      req["folder"] = req.Q("folder");

      // The name is joined as given, and the whole new path is checked, so a name of ".." is
      // refused by the parent-segment test.
      var newFolder = req.Q("folder") + "/" + req.Q("name");

      if (!IsFolderAvailableForBrowsing(newFolder, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      WEBSITE.FILESYSTEM.createFolder(newFolder);

      WEBSITE.LogsAPI().Logs.Add(new Log.Options()
      {
        PastTenseActionWord = "Created Folder: " + req.Q("name"),
        User = req.Session.User,
        UserName = req.Session.User.Name
      });
    }

    [ArgyleFoxRequest("folders-file-trash")]

    public void FoldersFileTrash(ArgyleFoxRequest req)
    {
      // The path is checked before logging, so a refused path is neither logged nor trashed.
      if (!IsFolderAvailableForBrowsing(req.Q("url"), out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // The deletion is logged before trashFile runs, naming the url and the session user.
      WEBSITE.LogsAPI().Logs.Add(new Log.Options()
      {
        PastTenseActionWord = "Deleted File: " + req.Q("url"),
        User = req.Session.User,
        UserName = req.Session.User.Name
      });

      WEBSITE.FILESYSTEM.trashFile(req.Q("url"));
    }

    [ArgyleFoxRequest("image-import")]

    public void ImageImport(ArgyleFoxRequest req)
    {
      WEBSITE.ImagesAPI().Images.Import(req);
    }

    [ArgyleFoxRequest("image-thumbnail")]

    public void ImageThumbnail(ArgyleFoxRequest req)
    {
      var path = req.Q("url");

      // The file extension picks the content type; an extension not listed leaves it empty, and
      // "jpg" and "jpeg" share a case.
      var ext = WEBSITE.FILESYSTEM.getFileExt(path);

      var contentType = string.Empty;

      switch (ext)
      {
        case "jpg":
        case "jpeg": contentType = "images/jpeg"; break;
        case "gif": contentType = "images/gif"; break;
        case "png": contentType = "images/png"; break;
        case "bmp": contentType = "images/bmp"; break;
        case "webp": contentType = "images/webp"; break;
        case "svg": contentType = "images/svg"; break;
      }

      // The thumbnail is rendered into memory and disposed after sending by the using block.
      using (var stream = new MemoryStream())
      {
        WEBSITE.ImagesAPI().Images.ThumbnailToStream(stream, path);

        // Rewinds the stream after ThumbnailToStream has written to it, so FileSender reads from
        // the first byte instead of the end.
        stream.Position = 0;

        // The download name is "thumbnail." followed by the source extension, e.g. thumbnail.png.
        var sender = new FileSender(req, stream, "thumbnail." + ext) { ContentType = contentType };

        sender.Send();
      }
    }

    #endregion

    // ===================================================
    // Recycle

    [ArgyleFoxRequest("recycle")]

    public void Recycle(ArgyleFoxRequest req)
    {
      // Runs the "site-recycle" service; only a failure adds anything to the reply.
      if (!WEBSITE.SERVICE.Run("site-recycle", out string errorMessage))
      {
        req.SetErrorMessage(errorMessage);
      }
    }

    // ===================================================
    // Restart

    [ArgyleFoxRequest("restart")]

    public void Restart(ArgyleFoxRequest req)
    {
      API.Restart(req);
    }

    #region Spellchecker/TinyMce Requests

    // ===================================================
    // TinyMce Spell Checker

    [ArgyleFoxRequest("tinymce-spellchecker")]

    public void TinySpellChecker(ArgyleFoxRequest req)
    {
      // The posted method and text are passed to the spell checker, and its result is merged into
      // the request's reply through Extend.
      var sc = new SpellChecker(WEBSITE, req.P("method"), req.P("text"));

      req.Extend(sc.spellcheck());
    }

    #endregion

    #region Tiny Mce Window Requests

    [ArgyleFoxRequest("tinymce-window")]

    public void TinyWindow(ArgyleFoxRequest req)
    {
      // Same lookup order as the other field requests: item, then field, then a check that the
      // field is an Html field before the TinyMCE window is written.
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      if (!item.Fields().GetOrCreate(req.Q("field"), out var dsField, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // The pattern match both tests the type and gives the typed variable used below.
      if (dsField is not FieldTypes.Html field)
      {
        req.SetErrorMessage("Wrong field type");

        return;
      }

      field.TinyMceWindowTo(req);
    }

    #endregion

    #region Datastore Item Update Requests

    [ArgyleFoxRequest("update")]

    // ===================================================
    // Update Request

    public async Task Update(ArgyleFoxRequest req)
    {
      // All field updates are read from the request by UpdateFrom; a failed result reports its own
      // error message.
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      var result = await item.UpdateFrom(req);

      if (!result)
      {
        req.SetErrorMessage(result.ErrorMessage);
      }
    }

    [ArgyleFoxRequest("update-draft-mode")]

    public void UpdateDraftMode(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      var fields = item.Fields();

      if (!fields.GetOrCreate(req.Q("field"), out var dsField, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // The current state is read before it is overwritten, because the copy rule below depends on
      // whether draft mode was already on.
      var isInDraftMode = dsField.IsInDraftMode;

      // The "active" query integer becomes the desired state, e.g. active=1 turns draft mode on
      // and active=0 turns it off.
      var enableDraftMode = req.QInt("active").ToBool();

      // When Draft mode was off and they are trying to turn it on,
      // and there is no draft value entered yet, we copy from the Published Value
      if (!isInDraftMode && enableDraftMode) // draft mode is off and we are trying to turn it on
      {
        // With Value "Hello", an empty DraftValue and draft mode off, turning it on makes
        // DraftValue "Hello"; an existing DraftValue such as "Hi" is kept as it is. Turning draft
        // mode off copies nothing.
        if (dsField.DraftValue.IsEmpty() && !dsField.Value.IsEmpty()) // nothing entered for draft value yet, but we have a published value...
        {
          dsField.DraftValue = dsField.Value; // copy published value to Draft Value
        }
      }

      dsField.IsInDraftMode = enableDraftMode;

      // Only turning draft mode on gives a toast; turning it off replies silently.
      if (enableDraftMode)
      {
        req.AddToastResponse("<h2>You have enabled Draft mode on this field.</h2>" +
          "<p>Updates made in draft mode will only be visible when you select &quot;preview draft&quot;.</p>" +
          "<p>When you are ready, you will need to transfer your updates from draft mode to live mode</p>");
      }
    }

    [ArgyleFoxRequest("datastoreitem-field-draft-to-live-input")]
    public void DatastoreItemFieldDraftToLiveInput(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      var fields = item.Fields();

      if (!fields.GetOrCreate(req.Q("field"), out var dsField, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      var input = new Input()
      {
        Title = $"Are you sure?"
      };

      // The dropdown defaults to "0", so submitting without changing it sends sure=0 and the
      // follow-up request cancels.
      var yesno = input.AddField($"Are you sure you want to overwrite your published value?", InputFieldTypes.DropDown, "sure", "0");
      yesno.AddOption("No", "0");
      yesno.AddOption("Yes", "1");

      req["data"] = input;
    }

    [ArgyleFoxRequest("datastoreitem-field-draft-to-live")]
    public void DatastoreItemFieldDraftToLive(ArgyleFoxRequest req)
    {
      // The confirmation is checked before anything is looked up, so a cancelled request does no
      // datastore work.
      if (!req.QInt("sure").ToBool())
      {
        req.SetErrorMessage("Cancelled.");

        return;
      }

      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      var fields = item.Fields();

      if (!fields.GetOrCreate(req.Q("field"), out var dsField, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // An empty draft is refused so the published value is never overwritten with nothing.
      if (dsField.DraftValue.IsEmpty())
      {
        req.SetErrorMessage("There is nothing entered in the draft version of this field.");

        return;
      }

      // Publishes the draft and turns draft mode off; the DraftValue itself is left in place.
      dsField.Value = dsField.DraftValue;
      dsField.IsInDraftMode = false;
    }

    [ArgyleFoxRequest("update-history")]

    public void UpdateHistory(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      // The history update is handled by the item for the named field.
      item.UpdateHistory(req, req.Q("field"));
    }

    [ArgyleFoxRequest("update-history-restore")]

    public void UpdateHistoryRestore(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      // The "restoreid" query integer chooses which history entry of the named field is restored.
      item.Restore(req, req.Q("field"), req.QInt("restoreid"));
    }

    [ArgyleFoxRequest("update-listorders")]

    public void UpdateListOrders(ArgyleFoxRequest req)
    {
      // Posted data is parsed into ids; only the "pages-section" Spid is handled, and any other
      // Spid gets the error below.
      var ids = req.P("data").ToIntegerArray();

      if (req.Spid == "pages-section")
      {
        // The first positive id identifies the page; for ids [0, 12, 15] it is 12. An array with
        // no positive id gives 0 and is refused.
        var id = ids.FirstOrDefault(i => i > 0);

        if (id == 0)
        {
          req.SetErrorMessage("No page section id was received.");

          return;
        }

        // Section 12 is looked up, then the page it belongs to, and that page's sections are
        // reordered with the whole ids array.
        if (!WEBSITE.PagesAPI().Pages.Sections.Get(id, out var section))
        {
          req.SetErrorMessage("That page section was not found. id=" + id);

          return;
        }

        if (!WEBSITE.PagesAPI().Pages.Get(section.PageId, out var page))
        {
          req.SetErrorMessage("That page was not found. id=" + section.PageId);

          return;
        }

        page.PageSections.UpdateListorders(ids);

        return;
      }

      req.SetErrorMessage("This feature has been deprecated. Please contact your administrator for more information. spid=" + req.Spid);
    }

    [ArgyleFoxRequest("update-read-only")]
    public void UpdateReadOnly(ArgyleFoxRequest req)
    {
      req.SetErrorMessage(DeprecatedMessage);
    }

    [ArgyleFoxRequest("upload")]

    public void Upload(ArgyleFoxRequest req)
    {
      if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
      {
        req.SetErrorMessage("That item does not exist.");

        return;
      }

      // The upload is received into the named field first, and the log entry records item, field
      // and user afterwards.
      item.ReceiveUpload(req, req.Q("field"));

      WEBSITE.LogsAPI().Logs.Add(new Log.Options()
      {
        Item = item,
        PastTenseActionWord = "Uploaded a File",
        Field = req.Q("field"),
        User = req.Session.User
      });
    }

    [ArgyleFoxRequest("upload-create")]
    public void UploadCreate(ArgyleFoxRequest req)
    {
      req.SetErrorMessage(DeprecatedMessage);
    }

    #endregion

    #region Update Before Hooks

    /// <summary>
    /// Runs first among the update handlers for "system-users", so these checks can invalidate a
    /// change before later handlers see it.
    /// </summary>
    [OnUpdate("system-users", WebsiteRequest.Priorities.AbsoluteFirst)]
    public void OnUserUpdate(DatastoreItemUpdateRequest req)
    {
      // An Id that matches no user returns without invalidating the update.
      if (!API.Users.Get(req.Id, out var user))
        return;

      if (req.Field.Name == "email")
      {
        // An email already owned by a different user is refused; the user's own current address
        // passes because the Ids match.
        if (API.Users.GetByEmail(req.RequestedValue, out var checkuser) && checkuser.Id != user.Id)
        {
          req.Invalidate("Another user already owns that email address.");

          return;
        }
      }

      // Any update to the password field is refused here.
      if (req.Field.Name == "password")
      {
        req.Invalidate("You cannot set the user's password from here.");

        return;
      }
    }

    [Hook("item-update-before")]
    public void onUpdateBefore(DatastoreItemUpdateRequest req)
    {
      // Only "image" fields are handled; every other field type passes through unchanged.
      switch (req.Field.Type)
      {
        case "image":

          // A remote image URL is downloaded into the datastore's public folder; only after a
          // successful download are the requested and final values replaced with the local server
          // path.
          if (req.RequestedValue.StartsWith("http") && req.RequestedValue.IsImage())
          {
            // The file name is taken from the URL and lower-cased, then filesGetNewFilename gives
            // the server path to use under /files/public-files/<spid>/.
            var origFilename = WEBSITE.FILESYSTEM.getURLFilename(req.RequestedValue).ToLower();

            var newServerPath = WEBSITE.FILESYSTEM.filesGetNewFilename("/files/public-files/" + req.Spid + "/" + origFilename);

            var newLocalPath = WEBSITE.FILESYSTEM.castLocalFile(newServerPath);

            Logger.Important("Downloading " + newServerPath + "...");

            // The progress callback is empty, so download progress is not reported.
            var downloader = new FileDownloader(req.RequestedValue, new FileInfo(newLocalPath), (pct) =>
            {
            });

            if (downloader.Download(out var error))
            {
              req.RequestedValue = newServerPath;
              req.FinalValue = newServerPath;
            }
          }

          // This test runs on the value as it stands now, which is the local path when the
          // download above succeeded.
          if (WEBSITE.ImagesAPI().Images.IsImage(req.RequestedValue))
          {
            // Resizing happens only when the field has a width above 0, a height above 0 and
            // non-empty constraints; a field with width 800 and height 0 is stored unresized.
            if (req.Field.Field.Image.Width > 0 && req.Field.Field.Image.Height > 0 && !req.Field.Field.Image.Constraints.IsEmpty())
            {
              var image = WEBSITE.ImagesAPI().Images.Get(req.RequestedValue);

              if (image.IsValid)
              {
                image.Resize(req.Field.Field.Image.Width, req.Field.Field.Image.Height, Images.Image.ToConstraints(req.Field.Field.Image.Constraints), out string errorMessage);
              }
            }
          }
          else
          {
            // An empty value clears the field instead of being rejected.
            if (req.RequestedValue.IsEmpty())
            {
              req.FinalValue = string.Empty;

              return;
            }

            var ext = WEBSITE.FILESYSTEM.getFileExt(req.RequestedValue);

            // The update is refused with an HTML message naming the upper-cased extension, e.g.
            // "PDF" for a .pdf file.
            req.Invalidate("<h1>You tried to upload a " + ext.ToUpper() + " file...</h1>" +
              "<p>Sorry, it looks like the file that you are trying to upload is not a valid image file.</p>" +
              "<div>The following are valid image file types: " +
              "<ul>" +
              "<li>.jpg</li>" +
              "<li>.png</li>" +
              "<li>.gif</li>" +
              "</div>");

            // The refused file is deleted only when its path is inside the browsable public
            // folder.
            if (IsFolderAvailableForBrowsing(req.RequestedValue, out _))
            {
              WEBSITE.FILESYSTEM.deleteFile(req.RequestedValue);
            }

            // The stored value is emptied so the refused path is not saved.
            req.FinalValue = string.Empty;
          }

          break;
      }
    }

    #endregion

    #region Update Hooks

    [OnUpdate("cms-settings")]
    public void OnSettings(DatastoreItemUpdateRequest req)
    {
      API.Settings.SetTableDefaultMaximumRows();
    }

    [Hook("item-update")]
    public void onItemUpdate(DatastoreItemUpdateRequest req)
    {
      switch (req.Spid)
      {
        case "spids-fields":

          // A changed field definition is reloaded; an unknown Id gives null and the reload is
          // skipped.
          var field = API.Fields.Get(req.Id);

          field?.Reload();

          break;

        case "spids":

          var d = WEBSITE.Datastores.Get(req.Id);

          // An unknown datastore ends the hook at once through return instead of break.
          if (d == null) return;

          if (req.Field.Name.StartsWith("editfields"))
          {
            var newFields = req.RequestedValue;

            // For fields whose names start with "editfields", the final stored value is whatever
            // the datastore's field list returns after processing the new list.
            req.FinalValue = d.Fields().OnListChanged(newFields);
          }

          break;

        case "video":

          switch (req.Field.Name)
          {
            case "youtubeurl":

              // A YouTube id parsed from the URL is written to the item's "youtubeid" field; when
              // no id is found, youtubeid is left as it was.
              var youtubeId = req.RequestedValue.ParseYoutubeIdFromUrl();

              if (!youtubeId.IsEmpty())
              {
                req.DatastoreItem.Update("youtubeid", youtubeId);
              }

              break;
          }

          break;
      }
    }

    #endregion

    #region Image Resize

    [ArgyleFoxRequest("image-resize-input")]
    public void ImageResizeInput(ArgyleFoxRequest req)
    {
      if (!GetImageFrom(req, out Images.Image image, out string errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      var input = new Input()
      {
        Type = Input.Types.Standard,
        Title = "Resize an Image",
        LoadingText = "Resizing Image..."
      };

      // The form is prefilled with the image's current width; only the width is asked for.
      input.AddField("Image Width (in px)", InputFieldTypes.NumberBox, "width", image.Width.ToString());

      req["data"] = input;
    }

    [ArgyleFoxRequest("image-resize")]
    public void ImageResize(ArgyleFoxRequest req)
    {
      if (!GetImageFrom(req, out Images.Image image, out string errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // A width below 1, such as 0, is refused before any resizing.
      var width = req.PInt("width");

      if (width < 1)
      {
        req.SetErrorMessage("No width received.");

        return;
      }

      // Height comes from image.CalculateHeight for the new width, and the default constraints are
      // used.
      if (!image.Resize(width, image.CalculateHeight(width), Images.Image.ImageContraints.Default, out errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // The toast carries the resized image's public path so the client can show it.
      req.AddToastResponse("The image has been resized successfully.").AddImage(image.PublicPath);
    }

    /// <summary>
    /// Shared lookup for the resize requests: datastore from Spid, item from Id, field from the
    /// "field" query value, stored image path, then the image itself. Each failure sets a message
    /// and returns false.
    /// </summary>
    private bool GetImageFrom(ArgyleFoxRequest req, out Images.Image image, out string errorMessage)
    {
      if (!WEBSITE.Datastores.Get(req.Spid, out var ds))
      {
        errorMessage = "Datastore " + req.Spid + " not found";
        image = null;

        return false;
      }

      if (!ds.Items.Get(req.Id, out var item))
      {
        errorMessage = "Item not found.";

        image = null;

        return false;
      }

      var f = req.Q("field");

      if (f.IsEmpty())
      {
        errorMessage = "Don't know which field.";

        image = null;

        return false;
      }

      // The field's stored value is read as the image path; an empty value means the field has no
      // image.
      var imagePath = item.Data.Get(f);

      if (imagePath.IsEmpty())
      {
        errorMessage = "Image not found.";

        image = null;

        return false;
      }

      image = WEBSITE.ImagesAPI().Images.Get(imagePath);

      // On this failure image keeps the invalid image object instead of null; callers use only the
      // message.
      if (!image.IsValid)
      {
        errorMessage = "File is not a valid image.";

        return false;
      }

      // Success clears the message so both out values are always assigned.
      errorMessage = null;

      return true;
    }

    #endregion

    #region Other ArgyleFoxRequest Extensions

    [ArgyleFoxRequest("af-item-search")]

    public void OnFieldItemSearch(ArgyleFoxRequest req)
    {
      // Here the datastore comes from the posted "spid" value rather than req.Spid, while the item
      // still comes from req.Id.
      if (!WEBSITE.Datastores.Get(req.P("spid"), out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      if (!ds.Items.Get(req.Id, out var item))
      {
        req.SetErrorMessage("Item not found.");

        return;
      }

      if (!item.Fields().GetOrCreate(req.P("field"), out var field, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      // Only fields that implement the search interface can answer; the search text is posted as
      // "search".
      if (field is not FieldTypes.ISearchField sf)
      {
        req.SetErrorMessage("Incorrect field type");

        return;
      }

      req["data"] = sf.Search(req.P("search"));
    }

    [ArgyleFoxRequest("af-item-menu-get")]
    public void OnDatastoreItemMenu(ArgyleFoxRequest req)
    {
      if (!WEBSITE.Datastores.Get(req.Spid, out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      if (!ds.Items.Get(req.Id, out var item))
      {
        req.SetErrorMessage($"Item [{req.Id}] not found.");

        return;
      }

      // The menu is built for the current session user.
      req["data"] = item.GetMenu(req.Session.User);
    }

    [ArgyleFoxRequest("af-field-password")]
    public void OnFieldPassword(ArgyleFoxRequest req)
    {
      // Like the item search, this request reads the datastore from the posted "spid" value.
      if (!WEBSITE.Datastores.Get(req.P("spid"), out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      if (!ds.Items.Get(req.Id, out var item))
      {
        req.SetErrorMessage("Item not found.");

        return;
      }

      if (!item.Fields().GetOrCreate(req.P("field"), out var field, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      if (field is not FieldTypes.Password pf)
      {
        req.SetErrorMessage("Incorrect field type");

        return;
      }

      // The password field handles the request itself; only its failure adds a message here.
      if (!pf.OnRequest(req, out errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }
    }

    [ArgyleFoxRequest("af-field-password-clear")]
    public void OnFieldPasswordClear(ArgyleFoxRequest req)
    {
      if (!WEBSITE.Datastores.Get(req.P("spid"), out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      if (!ds.Items.Get(req.Id, out var item))
      {
        req.SetErrorMessage("Item not found.");

        return;
      }

      if (!item.Fields().GetOrCreate(req.P("field"), out var field, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      if (field is not FieldTypes.Password pf)
      {
        req.SetErrorMessage("Incorrect field type");

        return;
      }

      // Clearing reports success with a toast; a failure returns the field's own error message.
      if (!pf.Clear(req, out errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      req.AddToastResponse("The value has been cleared");
    }

    [ArgyleFoxRequest(DatastoreEditAction)]
    public void OnDatastoreEditAction(ArgyleFoxRequest req)
    {
      // Only users holding SuperAdminRole may open a datastore's settings; the role check comes
      // before the datastore lookup.
      if (!req.Session.User.Roles.Contains<SuperAdminRole>())
      {
        req.SetErrorMessage("Your user account doesn't have enough clearance to do this.");
        return;
      }

      if (!WEBSITE.Datastores.Get(req.Spid, out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      // The edit response opens the "spids" editor for this datastore's Id, which OnDatastore then
      // fills in.
      req.AddEditResponse("spids", ds.Id);
    }

    [ArgyleFoxRequest(EditDatastoreProperties)]
    public void OnEditDatastoreProperties(ArgyleFoxRequest req)
    {
      if (!WEBSITE.Datastores.Get(req.Spid, out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      // The datastore handles its own properties request once it has been found.
      ds.OnEditDatastoreProperties(req);
    }

    [ArgyleFoxRequest("image-alt-tag-edit")]

    public void OnImageAltTagEdit(ArgyleFoxRequest req)
    {
      // The datastore is taken from the "spid" query value and the item from req.Id; the field
      // must be an Image field before its alt-tag editor runs.
      if (!WEBSITE.Datastores.Get(req.Q("spid"), out var ds))
      {
        req.SetErrorMessage("Datastore not found.");

        return;
      }

      if (!ds.Items.Get(req.Id, out var item))
      {
        req.SetErrorMessage("Item not found.");

        return;
      }

      if (!item.Fields().GetOrCreate(req.Q("field"), out var field, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }

      if (field is not FieldTypes.Image imageField)
      {
        req.SetErrorMessage("Incorrect field type");

        return;
      }

      imageField.OnAltTagEditor(req);
    }

    [ArgyleFoxRequest("tool-window-open")]

    public void OnToolWindow(ArgyleFoxRequest req)
    {
      // Tool windows open through the API; only a failure adds a message.
      if (!API.ToolWindows.OnOpen(req, out var errorMessage))
      {
        req.SetErrorMessage(errorMessage);

        return;
      }
    }

    [ArgyleFoxRequest("argylefox-global-item-menu")]

    public void OnGlobalItemMenu(ArgyleFoxRequest req)
    {
      API.GlobalActions.GetMenu(req);
    }

    [ArgyleFoxRequest("argylefox-global-action-input")]

    public Task OnGlobalActionInput(ArgyleFoxRequest req)
    {
      // The task from GetInput is returned directly instead of awaited here.
      return API.GlobalActions.GetInput(req);
    }

    [ArgyleFoxRequest("argylefox-global-action")]

    public Task OnGlobalAction(ArgyleFoxRequest req)
    {
      return API.GlobalActions.Invoke(req);
    }

    #endregion
    #region External Requests

    [WebsiteRequest("system-users-failed-logins-ban-ip-address")]

    public void BanUserIpAddress(WebsiteRequest req)
    {
      // The "fl" query value is the token that finds the failed login entry; an unknown token
      // shows an error page.
      if (!API.Users.FailedLogins.BySid.TryGetValue(req.QueryString.Get("fl"), out var failedLogin))
      {
        req.SetHtmlPageTo("Sorry, something went wrong. We couldn't find that token.");

        return;
      }

      // Blocking the failed login's IP address can fail with a message, which is shown on the HTML
      // page.
      if (!failedLogin.BlockIpAddress(out var errorMessage))
      {
        req.SetHtmlPageTo("Sorry, something went wrong. " + errorMessage);

        return;
      }

      req.SetHtmlPageTo("Thank You. The user's IP address has been permanently blocked.");
    }

    [WebsiteRequest("system-users-blocked-ipaddresses-unban")]

    public void UnBanUserIpAddress(WebsiteRequest req)
    {
      // An unknown token is not treated as an error: the thank-you page is shown whether or not a
      // blocked entry was found and deleted.
      if (API.Users.BlockedIpAddresses.BySid.TryGetValue(req.QueryString.Get("fl"), out var failedLogin))
      {
        if (!failedLogin.Delete(out var errorMessage))
        {
          // Only a failed delete replies with an error message instead of the HTML page.
          req.SetErrorMessage(errorMessage);

          return;
        }
      }

      req.SetHtmlPageTo("Thank You. Your request was received successfully.");
    }

    #endregion
  }
}
