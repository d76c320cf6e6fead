/*
 * Connects the module to the website's hook, editor and request routes; each handler gets the
 * shared module API through DoAPI and hands the work to its Forms, Uploads, AutoCompletes or
 * InputProviders member. Most request handlers follow one pattern: a call returns a bool plus the
 * data or a message; on failure the message becomes the request's error, and on success the result
 * is stored on the request under "value" or "data". The static Version property decides which
 * script set GetJavascripts hands to the page's javascript builder.
 */
using Selmelio.Module.APIServer;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do.Fields;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using System.Threading.Tasks;

namespace Selmelio.Module.Do;

/// <summary>
/// Hooks into the Selmelio system making use of the DataObject Module.
/// </summary>
public class Hooks : WebsiteHooks
{
    /// <summary>
    /// Evaluated on every access, but DoAPI caches one API statically after its first call, so
    /// every Hooks instance and every website uses that first instance.
    /// </summary>
    private API API => WEBSITE.DoAPI();

    /// <summary>
    /// Provides what javascript version should be used and loaded into JavscriptBuilder
    /// for inclusion into a generated page.
    /// </summary>
    public static Versions Version { get; set; } = Versions.v3;

    /// <summary>
    /// Was instantiated to provide access to a website which makes use of the
    /// DataObject Module
    /// </summary>
    /// <param name="website"></param>
    public Hooks(iWebsite website) : base(website) { }

    #region Search Functionality

    [Hook("cms-slider")]
    public void OnSlider(Slider slider)
    {
    }

    #endregion

    #region ArgyleFox Editor Hooks

    [Editor("do-forms")]
    public void OnForm(Editor editor)
    {
        // The null-conditional call means an id with no matching form leaves the editor untouched.
        API.Forms.Get(editor.Id)?.AddTo(editor);
    }

    [Editor("do-forms-fields")]
    public void OnFormField(Editor editor)
    {
        API.Forms.Fields.Get(editor.Id)?.AddTo(editor);
    }

    [Editor("do-forms-fields-options")]
    public void OnFormFieldOption(Editor editor)
    {
        API.Forms.Fields.Options.Get(editor.Id)?.AddTo(editor);
    }

    #endregion

    #region CMS 

    [Hook("pages3-javascript-builder")]
    public void OnJavascriptBuilder(JavascriptBuilder builder)
    {
        // Scripts are added in array order for whichever Version is set at the time the page is
        // built.
        string[] javascripts = GetJavascripts();
        foreach (string javascript in javascripts)
        { builder.AddJavascriptResource(javascript); } 
    }

    private static readonly string[] JavascriptsV1 = new string[]
    {
        "/functions/modules/do/sections/js/jquery.do.js",
        "/functions/modules/do/sections/js/jquery.doinputbutton.js",
        "/functions/modules/do/sections/js/jquery.doinputfield.js"
    };

    private static readonly string[] JavascriptsV2 = new string[] { "/functions/modules/do/sections/js/jquery.do2.js" };
    public static readonly string[] JavsacriptsV3 = new string[] { "/functions/modules/do/sections/js/jquery.do3.js" };

    public static string[] GetJavascripts()
    {
        // Any Version other than v3 or v2 falls through to the three v1 scripts.
        if (Do.Hooks.Version == Versions.v3)
        {
            return JavsacriptsV3;
        }

        if (Do.Hooks.Version == Versions.v2)
        { 
            return JavascriptsV2;
        }
        else
        {
            return JavascriptsV1;
        }
    }

    [WebsiteRequest("do-tinymce-css")]
    public void OnTinyMceCSS(WebsiteRequest req)
    {
        // Answers with an empty stylesheet and ends the request so nothing further is written.
        req.HttpContext.Response.ContentType = "text/css";
        req.HttpContext.Response.Write(string.Empty);
        req.End();
    }

    [ArgyleFoxRequest("do-upload")]
    public async Task OnUpload(ArgyleFoxRequest req)
    {
        var files = await req.HttpContext.Request.ReadFormAsync();

        string filename;
        string message;

        // On failure only the error message is set; on success the stored filename is returned to
        // the client as "value".
        if (!this.API.Uploads.ArgyleFox.TryAdd(req, out filename, out message))
        { req.SetErrorMessage(message); return; }

        req["value"] = filename;
    }

    /// <summary>
    /// Shares the "do-upload" name with the ArgyleFox handler but serves API server requests that
    /// have the UploadFile capability, returning the filename wrapped in a response object under
    /// "data".
    /// </summary>
    [APIRequest("do-upload", typeof(Capabilities.UploadFile))]
    public void OnUpload(APIRequest req)
    {
        string filename;
        string message;

        if (!this.API.Uploads.APIServer.TryAdd(req, out filename, out message))
        { req.SetErrorMessage(message); return; }

        req["data"] = new Responses.UploadFile.Response(filename);
    }

    #endregion

    #region Auto Complete Functionality - ArgyleFox Version

    [ArgyleFoxRequest("do-autocomplete")]
    public void OnAutoComplete(ArgyleFoxRequest req)
    {
        if (!this.API.AutoCompletes.GetValues(req, out AutoCompleteValue[] data, out string message))
        { req.SetErrorMessage(message); return; }

        req["data"] = data;
    }

    #endregion

    #region Auto Complete Functionality - ArgyleFox VersionA Input Provider Version

    [ArgyleFoxRequest("do-autocomplete-input-provider")]
    public void OnAutoCompleteInputProvider(ArgyleFoxRequest req)
    {
        // The provider is chosen by the "inputprovider" parameter; an unknown name produces an
        // error that includes that name.
        if (!this.API.InputProviders.All.TryGetValue(req.P("inputprovider"), out InputProvider provider))
        { req.SetErrorMessage("provider " + req.P("inputprovider") + " not found"); return; }

        string message;
        // When GetInput fails the handler returns without setting an error or any data.
        if (!provider.GetInput(req.Id, out Input data, out message))
        { return; }

        req["data"] = data;
    }

    #endregion

    #region Auto Complete Functionality - ArgyleFox Version - Selection Inputs

    [ArgyleFoxRequest("do-autocomplete-selection-inputs")]
    public void OnAutoCompleteInputProviderSelect(ArgyleFoxRequest req)
    {
        if (!this.API.AutoCompletes.GetSelectionInputs(req, out InputField[] data, out string message))
        { req.SetErrorMessage(message); return; }

        req["data"] = data;
    }

    #endregion

    #region Auto Complete Functionality - WebsiteRequest Version

    /// <summary>
    /// Website request variant of "do-autocomplete"; it makes the same GetValues call as the
    /// ArgyleFox handler and stores the values under "data".
    /// </summary>
    [WebsiteRequest("do-autocomplete")]
    public void OnAutoComplete(WebsiteRequest req)
    {
        if (!this.API.AutoCompletes.GetValues(req, out AutoCompleteValue[] data, out string message))
        { req.SetErrorMessage(message); return; }

        req["data"] = data;
    }

    #endregion
}
