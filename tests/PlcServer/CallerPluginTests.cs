/*
 * Checks what a plugin of the tests/BackOfficeCaller program adds to the server. Its auto-complete
 * and input providers answer through the back office and the public remote endpoint, its own API
 * action claims an upload made by an API key, and its trigger can be assigned to an e-mail
 * template. StartedCaller starts the caller program once, with a fixed e-mail and password. Its
 * SignIn authenticates with those credentials and wraps the returned session id in a
 * BackOfficeViews. Each test signs in again and builds the forms, keys or templates it needs
 * through the views before calling the plugin.
 */
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.APIServerKeys;

namespace Tests.PlcServer;

/// <summary>
/// tests/BackOfficeCaller started once for the tests that call it, with a user of its own.
/// </summary>
public sealed class StartedCaller : IAsyncLifetime
{
    /// <summary>
    /// Start creates the user with these credentials and SignIn authenticates with the same pair,
    /// so the two must stay in step.
    /// </summary>
    public const string Email = "plugins@plc.example";
    private const string Password = "plugin-secret";

    public BackOfficeCallerProgram Caller { get; } = new();

    public Task InitializeAsync() => Caller.Start(Email, Password);

    public async Task DisposeAsync() => await Caller.DisposeAsync();

    /// <summary>
    /// Authenticate answers with a JSON object whose "sid" becomes the session of the returned
    /// views.
    /// </summary>
    public async Task<BackOfficeViews> SignIn() =>
        new(Caller.Http, (string)(await BackOffice.Authenticate(Caller.Http, Email, Password))["sid"]);
}

/// <summary>
/// What a plugin adds to the forms, the API server and the e-mail templates: its auto-complete and
/// input providers, an API action of its own that claims an upload, and a trigger.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class CallerPluginTests(StartedCaller started)
{
    private HttpClient Http => started.Caller.Http;

    [Fact]
    public async Task Auto_complete_answers_from_a_plugins_providers_in_the_back_office_and_to_the_public()
    {
        var views = await started.SignIn();
        await views.Open("do-forms-manager");
        // The single response of CreateForm carries the new form's id, used below as appid and
        // linkid. A second form is made so that each search term matches exactly one of the two.
        var id = (int)(await views.Call("do-forms-manager-CreateForm", "", new() { ["name"] = "Intake Survey" }))["responses"].Single()["id"];
        await views.Call("do-forms-manager-CreateForm", "", new() { ["name"] = "Exit Interview" });
        await views.Open("do-form-manager", "appid=" + id);
        await views.Call("do-form-manager-CreateField", "appid=" + id, new() { ["name"] = "Shift", ["fieldtype"] = "0" });
        // Calls the remote endpoint without a session id, as a visitor, and parses the body;
        // t.Result rethrows a failed request wrapped in an AggregateException.
        Task<JObject> Public(string provider, string term) =>
            Http.GetStringAsync($"remote/?action=do-autocomplete&provider=BackOfficeCaller.{provider}&term={term}").ContinueWith(t => JObject.Parse(t.Result));

        var backOffice = await views.Call("do-autocomplete", "provider=BackOfficeCaller.FormSuggestions&term=intake");
        var publicly = await Public("PublicFormSuggestions", "interview");
        var unknown = await views.Call("do-autocomplete", "provider=BackOfficeCaller.NoSuchProvider&term=intake");
        var notPublic = await Public("FormSuggestions", "intake");
        // The input provider is chosen by the MD5 hash of its full name, not by the name itself.
        var input = await views.Call("do-autocomplete-input-provider", "linkid=" + id, new() { ["inputprovider"] = Selmelio.Core.StringExtensions.ToMD5("BackOfficeCaller.FormInputs") });
        var selection = await views.Call("do-autocomplete-selection-inputs", "provider=BackOfficeCaller.FormSuggestions&linkid=" + id);

        // The label is the form's name and the value its id as a string.
        Assert.Equal(("Intake Survey", id.ToString()), ((string)backOffice["data"].Single()["label"], (string)backOffice["data"][0]["value"]));
        Assert.Equal("Exit Interview", (string)publicly["data"].Single()["label"]);
        // An unknown provider and a provider asked for publicly that is not public both answer
        // "Provider not found", each naming the request type it was looked up for.
        Assert.Equal("Provider not found [Selmelio.Module.SolriVan.ArgyleFoxRequest]", (string)unknown["message"]);
        Assert.Equal("Provider not found [Selmelio.Sitepages.CMS.WebsiteRequest]", (string)notPublic["message"]);
        Assert.Equal(("Intake Survey", "Shift"), ((string)input["data"]["title"], (string)input["data"]["fields"].Single()["question"]));
        // Only the first character of the generated variable name is fixed, "F".
        Assert.Equal("F", ((string)selection["data"].Single()["variable"])[..1]);
        Assert.Equal("Shift", (string)selection["data"][0]["question"]);
    }

    [Fact]
    public async Task An_upload_is_claimed_through_a_plugins_api_action_by_the_key_that_made_it_alone()
    {
        var views = await started.SignIn();
        // Both keys get the same capabilities, the built-in upload and the plugin's claim action,
        // so a refusal of the other key cannot come from a missing capability.
        var capabilities = new[] { typeof(Selmelio.Module.Do.Capabilities.UploadFile).FullName, "BackOfficeCaller.ClaimUpload" };
        var (_, owner) = await Create(views, "owner", false, capabilities);
        var (_, other) = await Create(views, "other", false, capabilities);
        // The upload's answer gives, in data.filename, the code by which the upload is claimed.
        var upload = await Post(Http, "remote/apiv1/?action=do-upload", owner, BackOfficeFiles.File("file", "Shift Plan.txt", "plan"u8.ToArray()));
        Task<JObject> Claim(string key) => Post(Http, "remote/apiv1/?action=caller-claim-upload", key, BackOfficeFiles.Form(("code", (string)upload["data"]["filename"])));

        // The other key claims first, while the upload still exists; the owner's claim after it
        // moves the file.
        var byOther = await Claim(other);
        var byOwner = await Claim(owner);

        var files = Path.Combine(started.Caller.Folder, "wwwroot", "files");
        Assert.Equal("Uploads not found", (string)byOther["message"]);
        // The claimed name is lower-cased and hyphenated: "Shift Plan.txt" becomes
        // "shift-plan.txt".
        Assert.Equal(("OK", "shift-plan.txt"), ((string)byOwner["status"], (string)byOwner["data"]));
        Assert.Equal("plan", File.ReadAllText(Path.Combine(files, "public-files", "claimed", "shift-plan.txt")));
        // The claim moves the file rather than copying it: it is gone from the API server's
        // temporary uploads.
        Assert.False(File.Exists(Path.Combine(files, "temp", "do-uploads", "apiserver", "shift-plan.txt")));
    }

    [Fact]
    public async Task A_template_is_given_a_plugins_trigger_by_its_full_name()
    {
        var views = await started.SignIn();
        await views.Open("email-queue");
        await views.Call("email-queue-create-template", "name=shift-mail&subject=Shift started&body=<p>Started</p>");
        // Refreshes the templates tab and finds the row by its internal name, so each call reads
        // the current state, including the trigger.
        async Task<BackOfficeViews.TableRow> Template() =>
            BackOfficeViews.Row(await views.RefreshedTab("email-queue", "templates"), "Internal Name", "shift-mail");
        var template = await Template();

        // The input form of the assign-hook action lists the triggers; the plugin's trigger is
        // offered by its full name.
        var form = await views.Call("email-queue-input", $"appaction=email-queue-assign-hook&linkid={template.Id}");
        var assigned = await views.Call(template.Action("-assign-hook"), $"linkid={template.Id}&triggertype=BackOfficeCaller.ShiftStarted");

        Assert.Contains(form["data"]["fields"].Single()["options"], o => (string)o["value"] == "BackOfficeCaller.ShiftStarted");
        Assert.Equal("OK", (string)assigned["status"]);
        // The table shows the trigger by its display name, not its full name.
        Assert.Equal("Shift Started", (await Template()).Fields["Trigger"]);
    }
}
