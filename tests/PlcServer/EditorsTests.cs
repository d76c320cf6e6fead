/*
 * Exercises the back office's generic editor actions (edit, update and delete) through
 * BackOfficeRequests against the running program. The tests check the PLC Server settings tab, the
 * hooks around an update, the copy kept on delete, and the permission refusals. Results are
 * checked both in the JSON replies and directly in the program's tables. One test points the
 * plcserversettings apikey at a second account and restores PlcServerProgram.AccountKey in a
 * finally block, so later tests in the collection see the usual key.
 */
using Newtonsoft.Json.Linq;
using PlcServer.ObjectModel;

namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class EditorsTests(PlcServerProgram program)
{
    /// <summary>
    /// Signs in again on every call and wraps the new session in a fresh BackOfficeRequests.
    /// </summary>
    private async Task<BackOfficeRequests> Admin() => new(program, await program.SignIn());

    private static async Task<int> SettingsId(BackOfficeRequests user) => (int)(await user.Get("cms-settings-id"))["data"];

    [Fact]
    public async Task The_settings_editor_holds_the_plc_server_tab_that_the_edit_settings_hook_adds()
    {
        // EnsureRegistered returns the client whose id and IP address the PLC Server tab has to
        // show.
        var client = await program.EnsureRegistered();
        var admin = await Admin();

        var edit = await admin.Edit("cms-settings", await SettingsId(admin));

        Assert.Equal("OK", (string)edit["status"]);
        var plc = BackOfficeRequests.Fields(edit, "PLC Server");
        // Keys are compared in sequence, so the tab's field order matters. The disabled flags
        // below show that only vpnconfig and vpnipaddress are read-only.
        Assert.Equal(new[] { "apikey", "clientapikey", "clientid", "vpnconfig", "vpnipaddress" }, plc.Keys);
        Assert.All(plc.Values, f => Assert.Equal("plcserversettings", (string)f["spid"]));
        Assert.Equal(new[] { "text", "text", "text", "textarea", "text" }, plc.Values.Select(f => (string)f["type"]));
        Assert.Equal(new[] { false, false, false, true, true }, plc.Values.Select(f => (bool)f["isDisabled"]));
        Assert.Equal((PlcServerProgram.AccountKey, client.Id, client.IpAddress),
            ((string)plc["apikey"]["value"], (string)plc["clientid"]["value"], (string)plc["vpnipaddress"]["value"]));
        Assert.Contains("themecolor", BackOfficeRequests.Fields(edit, "Properties").Keys);
    }

    [Fact]
    public async Task A_plc_server_field_saved_in_the_editor_is_the_account_key_the_upload_queue_uses()
    {
        await program.EnsureRegistered();
        var admin = await Admin();
        // Press 47 belongs to a second account only: its key can be fetched with that account's key alone.
        var account = new global::Portal.Account { APIKey = "account-key-2", Presses = { new Press { Id = 47, APIKey = "press-key-47" } } };
        // The second account is known to the fake portal only under its own key, so press 47's key
        // can be fetched only once that key is saved.
        program.Portal.Accounts[account.APIKey] = account;
        // FirstOrCreate returns the settings row, creating it when the table is empty.
        var settings = program.Table("plcserversettings").FirstOrCreate().Id;

        try
        {
            var saved = await admin.Update("plcserversettings", settings, "apikey", account.APIKey);
            // Sends one telegram for press 47 with machine counter 6001. The using block closes
            // the connection when the test ends.
            using var plc = await PlcServerProgram.SendTelegrams(PlcServerProgram.Telegram(47, 6001, 1001, 0));

            // Polls every 500 ms for up to 40 seconds. If the message never arrives, the loop
            // simply ends and the Contains assertion reports the failure.
            var until = DateTime.UtcNow.AddSeconds(40);
            while (!program.Portal.Messages.Any(m => m.PressId == 47 && m.Message.MachineCounter == 6001) && DateTime.UtcNow < until)
                await Task.Delay(500);
            Assert.Equal("OK", (string)saved["status"]);
            Assert.Contains(program.Portal.Messages, m => m.PressId == 47 && m.Message.MachineCounter == 6001);
            // The press key was fetched with the newly saved account key and stored in
            // plcserverpresses.
            Assert.Equal("press-key-47", program.Table("plcserverpresses").Query(new() { ["pressid"] = "47" }, 0).Single().Get("apikey"));
            var edit = await admin.Edit("cms-settings", await SettingsId(admin));
            Assert.Equal(account.APIKey, (string)BackOfficeRequests.Fields(edit, "PLC Server")["apikey"]["value"]);
        }
        finally
        {
            // Restores the usual account key even when an assertion fails, so later tests upload
            // with it.
            await admin.Update("plcserversettings", settings, "apikey", PlcServerProgram.AccountKey);
        }
    }

    [Fact]
    public async Task An_update_runs_the_before_hooks_and_the_on_update_methods_that_may_refuse_it_then_the_after_hooks()
    {
        var admin = await Admin();
        var email = BackOfficeRequests.NewEmail();
        var id = await admin.AddUser(email, "secret-one");
        // The editor is opened before a field is saved; it defines the user's fields (the picture is an image field).
        Assert.Equal("OK", (string)(await admin.Edit("system-users", id))["status"]);

        // Taking the admin's email and setting the password directly are both refused, each with
        // its own message.
        var taken = await admin.Update("system-users", id, "email", PlcServerProgram.AdminEmail);
        var password = await admin.Update("system-users", id, "password", "plain");
        // The image field is pointed at a file of the site that is no image: the file stays.
        var notes = Path.Combine(program.Folder, "wwwroot", "files", "notes.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(notes)!);
        File.WriteAllText(notes, "press notes");
        var image = await admin.Update("system-users", id, "image", "/files/notes.txt");
        // The rename succeeds, and the sign-in below shows that the original password still works
        // for the renamed user.
        var renamed = await admin.Update("system-users", id, "email", "renamed-" + email);

        Assert.Equal("Another user already owns that email address.", (string)taken["message"]);
        Assert.Equal("You cannot set the user's password from here.", (string)password["message"]);
        Assert.StartsWith("<h1>You tried to upload a TXT file...</h1>", (string)image["message"]);
        Assert.True(File.Exists(notes));
        Assert.Equal(("OK", "renamed-" + email), ((string)renamed["status"], (string)renamed["data"]["value"]));
        var row = program.Table("users").Query(new() { ["id"] = id.ToString() }, 0).Single();
        // The image field stays empty because the text file was refused, yet the file itself was
        // not deleted.
        Assert.Equal(("renamed-" + email, ""), (row.Get("email"), row.Get("image")));
        Assert.True((bool)(await program.Authenticate("renamed-" + email, "secret-one"))["authorized"]);

        // After the save of a datastore's field list, the item-update hook creates the fields it names.
        var spidsId = (int)(await admin.Get("edit-get-spid-id", ("spid", "plcserversettings")))["id"];
        // The field list is saved as a comma-separated string. After a refreshed edit, the
        // editor's unnamed tab holds exactly these two fields.
        await admin.Update("spids", spidsId, "editfields", "apikey,remarks");
        var edit = await admin.Edit("plcserversettings", program.Table("plcserversettings").FirstOrCreate().Id, refresh: true);
        Assert.Equal(new[] { "apikey", "remarks" }, BackOfficeRequests.Fields(edit, "").Keys);
    }

    [Fact]
    public async Task A_delete_keeps_a_copy_of_the_row_and_removes_the_item()
    {
        var admin = await Admin();
        var email = BackOfficeRequests.NewEmail();
        var id = await admin.AddUser(email, "secret-two");

        var deleted = await admin.Delete("system-users", id);
        // A second delete of the same id fails, with the same "does not exist" message the editor
        // gives.
        var again = await admin.Delete("system-users", id);

        Assert.True((bool)deleted["result"]);
        // The last row matching the link id is taken, and its body is the deleted user's row as
        // JSON.
        var copy = program.Table("caldeletes").Query(new() { ["linkid"] = id.ToString() }, 0).Last();
        Assert.Equal(email, (string)JObject.Parse(copy.Get("body"))["email"]);
        Assert.Empty(program.Table("users").Query(new() { ["email"] = email }, 0));
        Assert.Equal("That item does not exist.", (string)(await admin.Edit("system-users", id))["message"]);
        Assert.Equal((false, "That item does not exist."), ((bool)again["result"], (string)again["message"]));
        Assert.False((bool)(await program.Authenticate(email, "secret-two"))["authorized"]);
    }

    [Fact]
    public async Task A_user_without_the_items_role_cannot_open_update_or_delete_it_and_the_super_admin_can()
    {
        var admin = await Admin();
        var email = BackOfficeRequests.NewEmail();
        await admin.AddUser(email, "secret-three");
        var user = new BackOfficeRequests(program, (string)(await program.Authenticate(email, "secret-three"))["sid"]);
        var settings = await SettingsId(admin);
        // A random colour, so the value the admin saves cannot match one left by an earlier run.
        var color = "#" + Guid.NewGuid().ToString("N")[..6];

        // The new user holds no role on the settings item, so opening, updating and deleting are
        // each refused with their own message, while the admin's update and edit succeed.
        var opened = await user.Edit("cms-settings", settings);
        var updated = await user.Update("cms-settings", settings, "themecolor", "red");
        var deleted = await user.Delete("cms-settings", settings);
        var adminUpdated = await admin.Update("cms-settings", settings, "themecolor", color);
        var adminOpened = await admin.Edit("cms-settings", settings);

        Assert.Equal("The Security permissions on this item do not allow you to edit it.", (string)opened["message"]);
        Assert.Equal("Security permissions do not allow you to update this item.", (string)updated["message"]);
        Assert.Equal("The Security permissions on this item do not allow you to delete it.", (string)deleted["message"]);
        Assert.Equal("OK", (string)adminUpdated["status"]);
        Assert.Equal(color, (string)BackOfficeRequests.Fields(adminOpened, "Properties")["themecolor"]["value"]);
    }
}
