/*
 * Tests that sign in as the admin of the shared running program and call back-office actions on
 * it, checking the JSON or script each answers. Every test goes through the same program fixture
 * of the collection, so what one test adds, such as the accented user, stays in its database for
 * the others. Most tests sign in through SignedInBackOffice; the data-script test also uses
 * BackOfficeViews to add a user, then signs that user in with program.Authenticate. The helper Q
 * turns key and value pairs into the dictionaries the calls take.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// The back office's own actions for the signed-in user and the site: profile, data script,
/// settings, permissions, first run, restart, recycle, global actions, and the retired actions.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class BackOfficeSystemTests(PlcServerProgram program)
{
    /// <summary>
    /// Builds a query or form dictionary from pairs; a key given twice makes ToDictionary throw an
    /// ArgumentException.
    /// </summary>
    private static Dictionary<string, string> Q(params (string Key, string Value)[] values) => values.ToDictionary(v => v.Key, v => v.Value);

    [Fact]
    public async Task My_profile_asks_for_its_fields_then_saves_them()
    {
        var office = await SignedInBackOffice.SignIn(program);

        // Calling the profile action without a form asks for its fields (status INPUT); the same
        // action with a form saves them, and a third call reads the stored values back.
        var ask = await office.Call("argylefox-my-profile");
        var saved = await office.Call("argylefox-my-profile", post: Q(("firstname", "Ada"), ("lastname", "Lovelace"), ("phone", "555-0101"),
            ("city", "London"), ("province", "ON"), ("country", "CA"), ("uitheme", "Dark"), ("isliveviewenabled", "0")));
        var again = await office.Call("argylefox-my-profile");

        Assert.Equal("INPUT", (string)ask["status"]);
        var fields = ask["input"]["fields"].ToDictionary(f => (string)f["variable"]);
        // Ada is the first name create-user gave the admin, so the form shows the stored profile
        // before anything is saved.
        Assert.Equal("Ada", (string)fields["firstname"]["value"]);
        Assert.Contains(fields["country"]["options"], o => (string)o["value"] == "CA" && (string)o["label"] == "Canada");
        Assert.Contains(fields["province"]["options"], o => (string)o["value"] == "NY");
        Assert.Equal("Your profile was updated successfully", (string)saved["_responses"][0]["Html"]);
        var now = again["input"]["fields"].ToDictionary(f => (string)f["variable"], f => (string)f["value"]);
        // Compared as one tuple, so a failure shows all five stored values together.
        Assert.Equal(("555-0101", "London", "ON", "CA", "0"), (now["phone"], now["city"], now["province"], now["country"], now["isliveviewenabled"]));
    }

    [Fact]
    public async Task The_data_script_and_the_settings_id_belong_to_the_signed_in_session()
    {
        // Cuts the assignment prefix and the trailing semicolon, newline and spaces so the rest
        // parses as JSON; "window.ArgyleFoxData = {\"sid\":\"x\"};\n" gives {"sid":"x"}.
        static JObject Data(string script) => JObject.Parse(script.Substring("window.ArgyleFoxData = ".Length).TrimEnd(';', '\n', '\r', ' '));
        var sid = await program.SignIn();
        var office = new SignedInBackOffice(program, sid);

        var script = await office.Send("argylefox-data-js");
        var text = await script.Content.ReadAsStringAsync();
        var settingsId = await office.Call("cms-settings-id");
        var views = await BackOfficeViews.SignIn(program);
        var email = BackOfficeViews.Unique("zoe") + "@plc.example";
        // The users manager's view is opened before its add-user button is called.
        await views.Open("user-groups-manager");
        // The names go percent-encoded as UTF-8, so the user's first name is stored as Zoë; the
        // data script of that user is then checked to carry it unchanged.
        await views.Call("user-groups-manager-add-user", $"firstname=Zo%C3%AB&lastname=Bront%C3%AB&email={email}&password=first-pass&logintoargylefoxright=1");
        var accented = await new SignedInBackOffice(program, (string)(await program.Authenticate(email, "first-pass"))["sid"]).Send("argylefox-data-js");
        var accentedText = await accented.Content.ReadAsStringAsync();

        Assert.Equal("application/javascript", script.Content.Headers.ContentType.MediaType);
        Assert.Equal("argylefox-data.js", script.Content.Headers.ContentDisposition.FileName);
        Assert.StartsWith("window.ArgyleFoxData = ", text);
        var data = Data(text);
        Assert.Equal((sid, PlcServerProgram.AdminEmail), ((string)data["sid"], (string)data["user"]["email"]));
        // The settings id must be that of the first cmssettings row, read from the SQLite file
        // directly.
        Assert.Equal(program.Table("cmssettings").FirstOrCreate().Id, (int)settingsId["data"]);
        Assert.Equal("Zoë", (string)Data(accentedText)["user"]["firstName"]);
    }

    [Fact]
    public async Task The_permission_of_an_item_is_made_once()
    {
        var office = await SignedInBackOffice.SignIn(program);
        // The id edit-get-spid-id answers for permission-store is used as the item whose
        // permission is asked for, under the spid spids.
        var id = (int)(await office.Call("edit-get-spid-id", Q(("spid", "permission-store"))))["id"];

        var first = await office.Call("datastoreitem-permissions-item", "spids", id);
        var again = await office.Call("datastoreitem-permissions-item", "spids", id);

        Assert.Equal(("spids", id), ((string)first["data"]["spid"], (int)first["data"]["itemid"]));
        Assert.Empty(first["data"]["roles"]);
        // A second request for the same item returns the record made by the first, not a new one.
        Assert.Equal((int)first["data"]["id"], (int)again["data"]["id"]);
    }

    [Fact]
    public async Task First_run_installs_and_names_the_admin_section_system_settings()
    {
        var office = await SignedInBackOffice.SignIn(program);

        var run = await office.Call("first-run");
        var slider = await office.Call("argylefox-slider");

        Assert.True((bool)run["triggered"]);
        // Sections sit inside groups, so all groups' sections are flattened into one list of
        // names.
        var sections = slider["data"]["groups"].SelectMany(g => g["sections"]).Select(s => (string)s["name"]).ToArray();
        Assert.Contains("System Settings", sections);
        Assert.DoesNotContain("Admin Settings", sections);
    }

    [Fact]
    public async Task Restart_and_recycle_hand_their_job_to_the_service()
    {
        var office = await SignedInBackOffice.SignIn(program);

        var restart = await office.Call("restart");
        var recycle = await office.Call("recycle");

        Assert.Equal(("OK", "The website is restarting."), ((string)restart["status"], (string)restart["_responses"][0]["Html"]));
        Assert.Equal("OK", (string)recycle["status"]);
        // A later call on the same session must still answer OK after both restart and recycle.
        Assert.Equal("OK", (string)(await office.Call("cms-settings-id"))["status"]);
    }

    [Fact]
    public async Task The_global_item_menu_lists_the_actions_of_a_type_and_unknown_actions_do_nothing()
    {
        var office = await SignedInBackOffice.SignIn(program);

        // An unknown type answers OK with an empty list, while a request without the key answers
        // only a message.
        var menu = await office.Call("argylefox-global-item-menu", Q(("solrivanglobalmenu", "no-such-type"), ("globalactionitemid", "1")));
        var noKey = await office.Call("argylefox-global-item-menu");
        var input = await office.Call("argylefox-global-action-input", Q(("solrivanglobalaction", "no-such-action"), ("globalactionitemid", "1")));
        var action = await office.Call("argylefox-global-action", Q(("solrivanglobalaction", "no-such-action"), ("globalactionitemid", "1")));

        Assert.Equal(("OK", 0), ((string)menu["status"], menu["data"].Count()));
        Assert.Equal("no solrivanglobalmenu key provided", (string)noKey["message"]);
        Assert.Equal("OK", (string)input["status"]);
        Assert.Null(input["data"]);
        Assert.Equal(("OK", 0), ((string)action["status"], action["_responses"].Count()));
    }

    [Fact]
    public async Task Retired_actions_answer_their_message()
    {
        var office = await SignedInBackOffice.SignIn(program);

        var settings = (int)(await office.Call("cms-settings-id"))["data"];

        var deprecated = new List<JObject>();
        // Each retired action is called on the settings item and must answer the same deprecation
        // error.
        foreach (var action in new[] { "copy", "disable", "enable", "update-read-only", "upload-create" })
            deprecated.Add(await office.Call(action, "cms-settings", settings));
        var history = await office.Call("update-history", "cms-settings", settings, Q(("field", "name")));
        var restore = await office.Call("update-history-restore", "cms-settings", settings, Q(("field", "name"), ("restoreid", "1")));

        Assert.All(deprecated, d => Assert.Equal(("ERROR", "This feature has been deprecated."), ((string)d["status"], (string)d["message"])));
        // The text must match the server's message exactly, word for word.
        const string redevelopment = "Sorry, this feature is current under re-development to improve stability and performance.";
        Assert.Equal((redevelopment, redevelopment), ((string)history["message"], (string)restore["message"]));
    }
}
