// The plugin parts of the caller, found by the framework's plugin scan as any plugin's are:
// auto-complete providers over the site's forms for the back office and the public, an input
// provider of a form, an API server action of its own that claims an upload, a live chart data
// handler, and a trigger that e-mail templates may be sent on.
using Selmelio.Module.APIServer;
using Selmelio.Module.ChartJs;
using Selmelio.Module.Do;
using Selmelio.Module.Emails;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace BackOfficeCaller;

public class Plugin(iWebsite website) : Selmelio.Sitepages.CMS.Plugin(website);

/// <summary>
/// Suggests the forms by their title; a chosen form inserts its fields.
/// </summary>
public class FormSuggestions(iWebsite website) : AutoCompleteProvider<ArgyleFoxRequest, Form>(website)
{
    public override Form[] GetItems() => WEBSITE.DoAPI().Forms.All.Values.ToArray();

    public override bool GetSelectionInputs(int id, out InputField[] fields, out string errorMessage)
    {
        fields = WEBSITE.DoAPI().Forms.Get(id, out Form form) ? form.ToInput().Fields.ToArray() : null;
        errorMessage = fields == null ? "Form not found" : null;
        return fields != null;
    }
}

public class PublicFormSuggestions(iWebsite website) : AutoCompleteProvider<WebsiteRequest, Form>(website)
{
    public override Form[] GetItems() => WEBSITE.DoAPI().Forms.All.Values.ToArray();
}

/// <summary>
/// The input of a form.
/// </summary>
public class FormInputs(iWebsite website) : InputProvider<Form>(website)
{
    public override OfItems<Form> GetItems() => WEBSITE.DoAPI().Forms;

    public override bool GetInput(Form item, out Input input, out string errorMessage)
    {
        input = item.ToInput();
        errorMessage = null;
        return true;
    }
}

public class ClaimUpload(iWebsite website) : Capability(website)
{
    public override string Description() => "Caller: Claims an upload";
}

public class CallerHooks(iWebsite website) : WebsiteHooks(website)
{
    /// <summary>
    /// Moves the upload of the code (form field "code") that this key made into the claimed
    /// folder; the answer is the file's new name.
    /// </summary>
    [APIRequest("caller-claim-upload", typeof(ClaimUpload))]
    public void OnClaimUpload(APIRequest req)
    {
        if (!req.TryGetUpload(req.P("code"), "/files/public-files/claimed", out var file, out var errorMessage))
        { req.SetErrorMessage(errorMessage); return; }
        req["data"] = file.Name;
    }
}

/// <summary>
/// Live chart data of an item: a point a second whose value is the item's id.
/// </summary>
public class ItemCounts(iWebsite website, int itemId) : RealtimeDataHandler(website, itemId)
{
    public override bool Get(DateTime from, DateTime to, out RealtimeData[] data, out string errorMessage)
    {
        data = new RealtimeData[] { new RealtimeData.Data { DateTime = to, Value = ItemId } };
        errorMessage = null;
        return true;
    }

    public override int MsInterval() => 1000;
    public override int MsDelay() => 6000;
    public override int MsDuration() => 60000;
    public override string Title() => "Item counts";
    public override string YTitle() => "Count";
}

/// <summary>
/// An event of the plugin's that e-mail templates may be sent on.
/// </summary>
public class ShiftStarted : iTrigger
{
    public string FullName => GetType().FullName;
    public string Name => "Shift Started";
}
