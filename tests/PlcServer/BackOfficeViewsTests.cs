/*
 * Drives each plugin view of the back office the way the back office does: open its container,
 * read tab HTML, ask for action forms, call actions, then check the JSON, toasts, redirects and
 * downloads. Each test signs in through BackOfficeViews.SignIn on the shared program. The helpers
 * read table rows out of tab HTML by data-spid, data-id and data-field. Since the database is
 * shared across the collection, tests make names with Unique, find rows by value rather than by
 * position, and some delete what they added. A view's tab contents are kept per session until
 * refreshed, so the order of calls matters.
 */
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The plugin views of the back office, each opened as the back office opens it and used through
/// its own actions.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class BackOfficeViewsTests(PlcServerProgram program)
{
    [Fact]
    public async Task Datastores_manager_lists_creates_exports_and_dedupes_datastores()
    {
        var views = await SignIn(program);
        // The random suffix keeps this datastore apart from any made by other tests or earlier
        // runs on the shared database.
        var name = Unique("gadgets");

        var view = await views.Open("datastores-manager");
        var byLoadTime = await views.Tab("datastores-manager", "datastoresbyloadtime");
        var form = await views.Input("datastores-manager", "create-datastore");
        // The datastore is created with its name in upper case and then asked for again in lower
        // case. The second call must be refused, and the row is later found under the lower-case
        // name.
        var created = await views.Call("datastores-manager-create-datastore", "name=" + name.ToUpper());
        var again = await views.Call("datastores-manager-create-datastore", "name=" + name);
        var datastores = await views.Tab("datastores-manager", "datastores");
        // Dedupe runs over every datastore, so only the prefix of its toast is checked.
        var dedupe = await views.Call("datastores-manager-dedupe");

        Assert.Equal("Datastores Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "datastores", "datastoresbyloadtime" }, Tabs(view));
        // The container already carries the first tab's HTML, and that tab must list the spids
        // datastore.
        Assert.Contains("data-field=\"Datastore\">spids<", (string)view["Tabs"][0]["Content"]);
        Assert.Contains(Rows(byLoadTime), r => r.Fields["Datastore"] == "system-users");
        Assert.Equal("name", (string)form["fields"][0]["variable"]);
        Assert.Equal("OK", (string)created["status"]);
        Assert.Equal("Datastore already exists.", (string)again["message"]);
        var row = Row(datastores, "Datastore", name);
        // The datastore's row must hold an edit button addressed to the spids datastore with the
        // row's own id.
        Assert.Contains("data-edit-button data-spid=\"spids\" data-id=\"" + row.Id + "\"", row.Html);
        Assert.StartsWith("Duplicate Datastores Removed:", Toast(dedupe));

        // The export column's action name is the MD5 of the action type's full name. Row.Action
        // finds the data-action ending with that name, and FollowRedirect fetches the JSON file
        // that the redirect leads to.
        var export = await views.FollowRedirect(await views.Call(row.Action(ActionName(typeof(Selmelio.Module.SolriVan.Views.DatastoresView.Actions.ExportDatastore))), "linkid=" + row.Id));
        Assert.Equal(name + ".json", export.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(name, (string)JObject.Parse(await export.Content.ReadAsStringAsync())["name"]);

        // The plugin export is found by its button label. Its form offers plugin names as options,
        // and the chosen plugin's datastores come back as one zip that must contain
        // system-roles-label.json.
        var exportPlugin = Button(view, "Export Plugin Datastores...");
        var pluginForm = await views.Call("datastores-manager-input", "appaction=" + exportPlugin);
        Assert.Contains(pluginForm["data"]["fields"][0]["options"], o => (string)o["value"] == "Selmelio");
        var zip = await views.FollowRedirect(await views.Call(exportPlugin, "name=Selmelio"));
        Assert.Equal("Selmelio-datastores.zip", zip.Content.Headers.ContentDisposition.FileName);
        // The archive is read straight from the response stream.
        using var archive = new ZipArchive(await zip.Content.ReadAsStreamAsync());
        Assert.Contains(archive.Entries, e => e.Name == "system-roles-label.json");
    }

    [Fact]
    public async Task Datastore_manager_shows_the_fields_and_adds_and_removes_library_containers()
    {
        var views = await SignIn(program);
        var name = Unique("widgets");
        await views.Open("datastores-manager");
        await views.Call("datastores-manager-create-datastore", "name=" + name);
        var datastores = await views.Tab("datastores-manager", "datastores");
        // Row ids of the datastores tab are the ids the datastore manager takes as appid.
        var users = Row(datastores, "Datastore", "system-users-label").Id;
        var widgets = Row(datastores, "Datastore", name).Id;
        await views.Open("library-sections-manager");
        // The library sections are installed before the container list is read from the
        // AddLibrarySection form.
        await views.Call("library-sections-manager-install");

        var view = await views.Open("datastore-manager", "appid=" + users);
        var fields = Rows(await views.Tab("datastore-manager", "Fields", "appid=" + users));
        var q = "appid=" + widgets;
        var manager = await views.Open("datastore-manager", q);
        // The form's second field lists containers. The value of the one labelled
        // pages3/FourZeroFourPageSection is the id that is later found as the row id on both
        // library tabs.
        var form = await views.Input("datastore-manager", "AddLibrarySection", q);
        var container = (string)form["fields"][1]["options"].Single(o => (string)o["label"] == "pages3/FourZeroFourPageSection")["value"];
        // An unknown container id must be refused. The real container is then added with typeid 0,
        // which the LibrarySections tab lists, and with typeid 1, which the
        // BasePageLibrarySections tab lists.
        var missing = await views.Call("datastore-manager-AddLibrarySection", q + "&typeid=0&containerid=999999");
        await views.Call("datastore-manager-AddLibrarySection", q + "&typeid=0&containerid=" + container);
        await views.Call("datastore-manager-AddLibrarySection", q + "&typeid=1&containerid=" + container);
        var forItems = Rows(await views.Tab("datastore-manager", "LibrarySections", q));
        var forBasePage = Rows(await views.Tab("datastore-manager", "BasePageLibrarySections", q));
        // Removing the container from LibrarySections must leave the base-page entry, which has
        // its own remove action.
        await views.Call("datastore-manager-RemoveLibrarySection", q + "&linkid=" + container);
        var afterRemove = Rows(await views.Tab("datastore-manager", "LibrarySections", q));
        var basePageKept = Rows(await views.Tab("datastore-manager", "BasePageLibrarySections", q));
        await views.Call("datastore-manager-RemoveBasePageLibrarySection", q + "&linkid=" + container);
        var basePageAfterRemove = Rows(await views.Tab("datastore-manager", "BasePageLibrarySections", q));
        var export = await views.FollowRedirect(await views.Call(Button(manager, "Export"), q));

        // The window title is the datastore's name, while the subtitle names the view.
        Assert.Equal("system-users-label", (string)view["WindowTitle"]);
        Assert.Equal("Datastore Manager", (string)view["WindowSubTitle"]);
        Assert.Equal(new[] { "Fields", "LibrarySections", "BasePageLibrarySections" }, Tabs(view));
        Assert.Contains(fields, f => f.Fields["Column"] == "usergroupsmanager" && f.Fields["Type"] == "app");
        Assert.Equal("Container not found.", (string)missing["message"]);
        Assert.Equal(container, Assert.Single(forItems).Id.ToString());
        Assert.Equal("pages3", forItems[0].Fields["Module"]);
        Assert.Equal(container, Assert.Single(forBasePage).Id.ToString());
        Assert.Empty(afterRemove);
        Assert.Single(basePageKept);
        Assert.Empty(basePageAfterRemove);
        Assert.Equal(name + ".json", export.Content.Headers.ContentDisposition.FileName);
    }

    [Fact]
    public async Task Datastore_item_manager_shows_the_history_after_a_tab_refresh_and_sets_an_old_value_again()
    {
        var views = await SignIn(program);
        var first = Unique("auditors");
        var second = Unique("inspectors");
        await views.Open("user-groups-manager");
        // A new role gives an item with a known id for the history and revert steps below.
        await views.Call("user-groups-manager-add-role", "name=" + first);
        var role = Row(await views.Tab("user-groups-manager", "roles"), "Role", first).Id;
        // The item manager takes appspid as the datastore and appid as the item id.
        var q = "appspid=system-roles&appid=" + role;

        // The view is opened before the updates, so its kept history tab does not show them until
        // datastore-item-manager-tab-refresh is called.
        var view = await views.Open("datastore-item-manager", q);
        // The name changes twice, first to first-a and then to second, and each change must add an
        // Updated row for the name property.
        foreach (var value in new[] { first + "-a", second })
            await views.Call("update", "spid=system-roles&linkid=" + role, new() { ["field"] = "name", ["value"] = value });
        var before = Rows(await views.Tab("datastore-item-manager", "history", q));
        var refresh = await views.Call("datastore-item-manager-tab-refresh", q + "&name=history");
        // Only the history rows of the two new values are kept, so other rows of the item are left
        // out of the checks.
        var history = Rows(await views.Tab("datastore-item-manager", "history", q)).Where(h => h.Fields["New Value"] == second || h.Fields["New Value"] == first + "-a").ToList();
        var old = history.Single(h => h.Fields["New Value"] == first + "-a");
        // Revert is called on the first-a row, and the roles tab must then show the role under
        // that name with the same id.
        var revert = await views.Call(old.Action("-Revert"), q + "&linkid=" + old.Id);
        var roles = await views.Tab("user-groups-manager", "roles");
        // An unknown item still opens a container titled "Item not found", with no tabs.
        var missing = await views.Open("datastore-item-manager", "appspid=system-roles&appid=999999");

        Assert.Equal(new[] { "history" }, Tabs(view));
        Assert.DoesNotContain(before, h => h.Fields["New Value"] == second);
        Assert.Equal("OK", (string)refresh["status"]);
        // Two updates in the same second keep their stored order, so the order is not checked.
        Assert.Equal(new[] { first + "-a", second }, history.Select(h => h.Fields["New Value"]).Order());
        Assert.All(history, h => Assert.Equal(("Updated", "name"), (h.Fields["Action"], h.Fields["Property Changed"])));
        Assert.Equal("This property has been set to the selected value.", Toast(revert));
        Assert.Equal(role, Row(roles, "Role", first + "-a").Id);
        Assert.Equal("Item not found", (string)missing["WindowTitle"]);
        Assert.Empty(missing["Tabs"]);
    }

    [Fact]
    public async Task Users_manager_adds_users_roles_and_groups_changes_passwords_and_deletes_groups()
    {
        var views = await SignIn(program);
        // The random part keeps the address unique on the shared users table.
        var email = Unique("grace") + "@plc.example";
        var group = Unique("night shift");

        var view = await views.Open("user-groups-manager");
        var form = await views.Input("user-groups-manager", "add-user");
        // The user is added with the email in upper case. The lower-case duplicate must be
        // refused, and the row is found under the lower-case address.
        var added = await views.Call("user-groups-manager-add-user", $"firstname=Grace&lastname=Hopper&email={email.ToUpper()}&password=abcdef&logintoargylefoxright=1");
        var duplicate = await views.Call("user-groups-manager-add-user", $"email={email}&password=abcdef");
        // The x-prefixed address is new, so the three-letter password is what this call must be
        // refused for.
        var weak = await views.Call("user-groups-manager-add-user", $"email=x{email}&password=abc");
        var user = Row(await views.Tab("user-groups-manager", "users"), "E-mail", email);
        var signIn = await program.Authenticate(email, "abcdef");
        // The change-password form is asked for with the user's row id, and its title must name
        // the user.
        var passwordForm = await views.Call("user-groups-manager-input", "appaction=user-groups-manager-change-password&linkid=" + user.Id);
        // A mismatched confirmation must be refused. The next call uses the row's own
        // change-password action with matching fields, and the new password must then sign in.
        var mismatch = await views.Call("user-groups-manager-change-password", "linkid=" + user.Id, new() { ["password"] = "brand-new-1", ["confirmpassword"] = "other-one" });
        var changed = await views.Call(user.Action("-change-password"), "linkid=" + user.Id, new() { ["password"] = "brand-new-1", ["confirmpassword"] = "brand-new-1" });
        var newSignIn = await program.Authenticate(email, "brand-new-1");
        // The " role" suffix keeps the role's name apart from the group made with the same base
        // name.
        await views.Call("user-groups-manager-add-role", "name=" + group + " role");
        var emptyRole = await views.Call("user-groups-manager-add-role", "name=");
        await views.Call("user-groups-manager-add-group", "name=" + group);
        await views.Call("user-groups-manager-add-group", "name=" + group + " kept");
        var roles = await views.Tab("user-groups-manager", "roles");
        var groupRow = Row(await views.Tab("user-groups-manager", "groups"), "Group", group);
        // The group is deleted through its row's action, and deleting the same id again must
        // answer "group not found".
        var deleted = await views.Call(groupRow.Action("-group-delete"), "linkid=" + groupRow.Id);
        var groups = await views.Tab("user-groups-manager", "groups");
        var deletedAgain = await views.Call("user-groups-manager-group-delete", "linkid=" + groupRow.Id);
        // The Sessions tab must list a session under the added user's full name, made by the
        // sign-ins above.
        var sessions = Rows(await views.Tab("user-groups-manager", "Sessions"));

        Assert.Equal("Argyle Fox Users Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "users", "roles", "groups", "Sessions" }, Tabs(view));
        // The labels are compared sorted, so their order on the view does not matter.
        Assert.Equal(new[] { "Group", "Refresh", "Role", "User" }, view["Buttons"].Select(b => (string)b["Label"]).Order());
        Assert.Equal(new[] { "firstname", "lastname", "email", "password", "logintoargylefoxright", "roles" }, form["fields"].Select(f => (string)f["variable"]));
        Assert.Equal("OK", (string)added["status"]);
        Assert.Equal("A user with that email address already exists.", (string)duplicate["message"]);
        Assert.StartsWith("The password does not meet complexity requirements.", (string)weak["message"]);
        Assert.Equal("Grace Hopper", user.Fields["User"]);
        // The user was added with logintoargylefoxright=1, and the row must show as checked with
        // the toggle-on icon.
        Assert.True(user.Checked);
        Assert.Contains("<i class=\"fa fa-toggle-on\"></i>", user.Html);
        Assert.True((bool)signIn["authorized"]);
        Assert.Equal("Change the password of Grace Hopper", (string)passwordForm["data"]["title"]);
        Assert.Equal("The passwords you entered do not match.", (string)mismatch["message"]);
        Assert.Equal("The password has been changed.", Toast(changed));
        Assert.True((bool)newSignIn["authorized"]);
        Assert.Contains(Rows(roles), r => r.Fields["Role"] == group + " role");
        Assert.Equal("No name was given.", (string)emptyRole["message"]);
        Assert.Equal("OK", (string)deleted["status"]);
        Assert.DoesNotContain(Rows(groups), r => r.Id == groupRow.Id);
        Assert.Equal("group not found", (string)deletedAgain["message"]);
        Assert.Contains(sessions, s => s.Html.Contains(">Grace Hopper<"));
    }

    [Fact]
    public async Task User_manager_shows_a_users_roles_emails_logins_and_sessions_and_changes_the_password()
    {
        var views = await SignIn(program);
        var email = Unique("ada") + "@plc.example";
        await views.Open("user-groups-manager");
        await views.Call("user-groups-manager-add-user", $"firstname=Ada&lastname=Byron&email={email}&password=first-pass&logintoargylefoxright=1");
        var id = Row(await views.Tab("user-groups-manager", "users"), "E-mail", email).Id;
        // One good and one bad sign-in must give exactly one successful login, one failed login
        // and one session on the user's tabs.
        await program.Authenticate(email, "first-pass");
        await program.Authenticate(email, "wrong-pass");
        var q = "appid=" + id;

        // The user manager takes the user's id as appid.
        var view = await views.Open("solrivan-user-manager", q);
        var roles = Rows(await views.Tab("solrivan-user-manager", "roles", q));
        // The third tab is a group whose name is read from the container. Its sub-tabs are asked
        // for as NAME|Logins and NAME|FailedLogins.
        var logins = (string)view["Tabs"][2]["Name"];
        var group = await views.Tab("solrivan-user-manager", logins, q);
        var successful = Rows(await views.Tab("solrivan-user-manager", logins + "|Logins", q));
        var failed = Rows(await views.Tab("solrivan-user-manager", logins + "|FailedLogins", q));
        var sessions = Rows(await views.Tab("solrivan-user-manager", "Sessions", q));
        // The action of the Change Password button is posted directly, and the later sign-in with
        // second-pass checks the change.
        var changed = await views.Call(Button(view, "Change Password"), q, new() { ["password"] = "second-pass", ["confirmpassword"] = "second-pass" });
        var missing = await views.Open("solrivan-user-manager", "appid=999999");

        Assert.Equal("Ada Byron", (string)view["WindowTitle"]);
        Assert.Equal("User Manager", (string)view["WindowSubTitle"]);
        Assert.Equal(new[] { "Roles", "Emails", "Logins", "Sessions" }, view["Tabs"].Select(t => (string)t["Label"]));
        // The new user's roles tab must show the Users role as checked.
        Assert.True(roles.Single(r => r.Fields["Role"] == "Users").Checked);
        Assert.Contains("Successful Logins", group);
        Assert.Contains("Failed Logins", group);
        Assert.Single(successful);
        Assert.Single(failed);
        Assert.Single(sessions);
        Assert.Equal("The password has been changed.", Toast(changed));
        Assert.True((bool)(await program.Authenticate(email, "second-pass"))["authorized"]);
        // An unknown id opens a container whose title carries the error and the id.
        Assert.Equal("Error: User not found. id=999999", (string)missing["WindowTitle"]);
    }

    [Fact]
    public async Task Group_role_and_permissions_managers_assign_users_and_roles_with_their_toggles()
    {
        var views = await SignIn(program);
        var email = Unique("alan") + "@plc.example";
        var name = Unique("operators");
        await views.Open("user-groups-manager");
        // The user, role and group are made here so their ids can be read from the users, roles
        // and groups tabs.
        await views.Call("user-groups-manager-add-user", $"firstname=Alan&lastname=Turing&email={email}&password=abcdefg");
        await views.Call("user-groups-manager-add-role", "name=" + name);
        await views.Call("user-groups-manager-add-group", "name=" + name);
        var user = Row(await views.Tab("user-groups-manager", "users"), "E-mail", email).Id;
        var role = Row(await views.Tab("user-groups-manager", "roles"), "Role", name).Id;
        var group = Row(await views.Tab("user-groups-manager", "groups"), "Group", name).Id;
        await views.Open("control-panels-manager");
        // A panel group is made, and datastoreitem-permissions-item answers the id of its
        // permission object for the permissions manager.
        await views.Call("control-panels-manager-AddGroup", "name=" + name);
        var panelGroup = Row(await views.Tab("control-panels-manager", "groups"), "Slider", name).Id;
        var permission = (int)(await views.Call("datastoreitem-permissions-item", "spid=system-slider-groups&linkid=" + panelGroup))["data"]["id"];

        var groupView = await views.Open("user-group-manager", "appid=" + group);
        // Toggles take the tab name, column 0 and the row id as linkid. With active=1 the user is
        // put into the group, and the answer's data must be true.
        var inGroup = await views.Call("user-group-manager-toggle", $"appid={group}&tab=users-assigned&column=0&linkid={user}&active=1");
        var groupUsers = Rows(await views.Tab("user-group-manager", "users-assigned", "appid=" + group));
        var roleView = await views.Open("role-manager", "appid=" + role);
        await views.Call("role-manager-toggle", $"appid={role}&tab=users-assigned&column=0&linkid={user}&active=1");
        // The role assignment is read back from the user's side, in the user manager's roles tab.
        var userRoles = Rows(await views.Tab("solrivan-user-manager", "roles", "appid=" + user));
        var permissionView = await views.Open("permissions-manager", "appid=" + permission);
        await views.Call("permissions-manager-toggle", $"appid={permission}&tab=roles-assigned&column=0&linkid={role}&active=1");
        await views.Call("permissions-manager-toggle", $"appid={permission}&tab=users-assigned&column=0&linkid={user}&active=1");
        // This active=0 toggle is sent for role id 1. Afterwards the permission must list only the
        // new role and only the new user.
        await views.Call("permissions-manager-toggle", $"appid={permission}&tab=roles-assigned&column=0&linkid=1&active=0");
        var assigned = (JObject)(await views.Call("datastoreitem-permissions-item", "spid=system-slider-groups&linkid=" + panelGroup))["data"];
        var missingGroup = await views.Open("user-group-manager", "appid=999999");
        var missingRole = await views.Open("role-manager", "appid=999999");
        var missingPermission = await views.Open("permissions-manager", "appid=999999");

        Assert.Equal(name + " Group Manager", (string)groupView["WindowTitle"]);
        Assert.True((bool)inGroup["data"]);
        Assert.True(groupUsers.Single(u => u.Id == user).Checked);
        // Every other user on the group tab must stay unchecked.
        Assert.All(groupUsers.Where(u => u.Id != user), u => Assert.False(u.Checked));
        Assert.Equal(name, (string)roleView["WindowTitle"]);
        Assert.Equal(new[] { "users-assigned" }, Tabs(roleView));
        Assert.True(userRoles.Single(r => r.Id == role).Checked);
        Assert.Equal(name, (string)permissionView["WindowTitle"]);
        Assert.Equal(new[] { "roles-assigned", "users-assigned" }, Tabs(permissionView));
        Assert.Equal(new[] { role }, assigned["roles"].Select(r => (int)r["id"]));
        Assert.Equal(new[] { user }, assigned["users"].Select(u => (int)u["id"]));
        Assert.Equal("Error: Group not found. id=999999", (string)missingGroup["WindowTitle"]);
        Assert.Equal("Error: Role not found. id=999999", (string)missingRole["WindowTitle"]);
        Assert.Equal("Error: Permission object not found. id=999999", (string)missingPermission["WindowTitle"]);
        Assert.Empty(missingGroup["Tabs"]);

        // The panel group is deleted at the end, with sure=1, so it does not stay in the shared
        // control panels.
        await views.Call("control-panels-manager-delete-button", $"spid=system-slider-groups&linkid={panelGroup}&fromtab=groups&sure=1");
    }

    [Fact]
    public async Task Control_panel_managers_add_toggle_sort_and_dedupe_groups_panels_and_buttons()
    {
        var views = await SignIn(program);
        var name = Unique("operations");

        var view = await views.Open("control-panels-manager");
        var added = await views.Call("control-panels-manager-AddGroup", "name=" + name);
        // The upper-case name must clash with the lower-case group made just before.
        var duplicate = await views.Call("control-panels-manager-AddGroup", "name=" + name.ToUpper());
        var group = Row(await views.Tab("control-panels-manager", "groups"), "Slider", name);
        // Turning the group off answers data true, and the row then reads as unchecked.
        var off = await views.Call("control-panels-manager-toggle", $"tab=groups&column=0&linkid={group.Id}&active=0");
        // After the move with beforeid=0, the group must be the first row of the groups tab.
        var toFront = await views.Call("control-panels-manager-table-sort", $"tab=groups&linkid={group.Id}&beforeid=0");
        var groupsFirst = Rows(await views.Tab("control-panels-manager", "groups"));
        // Reset is checked only by its toast.
        var reset = await views.Call("control-panels-manager-reset");

        // Panel group 1 is a shared item, so its panel order is recorded first and restored after
        // the sort checks.
        var panels = await views.Open("control-panel-group-manager", "appid=1");
        var order = Rows(await views.Tab("control-panel-group-manager", "sections", "appid=1")).Select(r => r.Id).ToArray();
        // Moves the last panel with beforeid=0, so it must come first, and then sorts all panels
        // by name.
        await views.Call("control-panel-group-manager-table-sort", $"appid=1&tab=sections&linkid={order[^1]}&beforeid=0");
        var moved = Rows(await views.Tab("control-panel-group-manager", "sections", "appid=1"));
        await views.Call("control-panel-group-manager-SortByName", "appid=1&sure=1");
        var sorted = Rows(await views.Tab("control-panel-group-manager", "sections", "appid=1"));
        // Restores the recorded order by moving each panel with beforeid set to the panel recorded
        // before it, and the first with 0. For a recorded order of 5, 3, 8 the calls are (5, 0),
        // (3, 5) and (8, 3).
        for (int i = 0; i < order.Length; i++)
            await views.Call("control-panel-group-manager-table-sort", $"appid=1&tab=sections&linkid={order[i]}&beforeid={(i == 0 ? 0 : order[i - 1])}");

        var buttons = await views.Open("control-panel-manager", "appid=1");
        // A button is added to panel 1. Adding one with no name, or to the unknown panel 999999,
        // must be refused.
        var button = await views.Call("control-panel-manager-AddButton", $"appid=1&name={name}&icon=bar-chart");
        var unnamed = await views.Call("control-panel-manager-AddButton", "appid=1&icon=bar-chart");
        var noPanel = await views.Call("control-panel-manager-AddButton", $"appid=999999&name={name}");
        var buttonRow = Row(await views.Tab("control-panel-manager", "buttons", "appid=1"), "Label", name);
        // The slider must list the new button with its bar-chart icon.
        var slider = await views.Call("argylefox-slider");
        // The button and the panel group are deleted at the end, and the group must then be gone
        // from the groups tab.
        await views.Call("control-panel-manager-delete-button", $"appid=1&spid=system-slider-sections-buttons&linkid={buttonRow.Id}&fromtab=buttons&sure=1");
        await views.Call("control-panels-manager-delete-button", $"spid=system-slider-groups&linkid={group.Id}&fromtab=groups&sure=1");
        var groupsLeft = Rows(await views.Tab("control-panels-manager", "groups"));

        Assert.Equal("Control Panels Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "groups" }, Tabs(view));
        // AddGroup answers exactly one edit response naming the new system-slider-groups item,
        // compared as JSON text.
        Assert.Equal(new JArray(new JObject { ["spid"] = "system-slider-groups", ["id"] = group.Id, ["type"] = "edit" }).ToString(), added["responses"].ToString());
        Assert.Equal("A Panel Group with that name already exists.", (string)duplicate["message"]);
        Assert.True(group.Checked);
        Assert.True((bool)off["data"]);
        Assert.Equal("OK", (string)toFront["status"]);
        Assert.Equal(group.Id, groupsFirst[0].Id);
        Assert.False(groupsFirst[0].Checked);
        Assert.Equal("Sliders Have Been Reset.", Toast(reset));
        Assert.Equal("Main Editor", (string)panels["WindowTitle"]);
        Assert.Equal(new[] { "sections", "roles-assigned", "users-assigned" }, Tabs(panels));
        Assert.Equal(order[^1], moved[0].Id);
        // After SortByName, the panel names must already be in ordinal order.
        Assert.Equal(sorted.Select(r => r.Fields["Panel"]).Order(StringComparer.Ordinal), sorted.Select(r => r.Fields["Panel"]));
        // Panel 1 is "Admin Settings", named "System Settings" once first-run has run.
        Assert.Contains((string)buttons["WindowTitle"], new[] { "Admin Settings", "System Settings" });
        Assert.Equal(new[] { "buttons", "roles-assigned", "users-assigned" }, Tabs(buttons));
        // The first response of AddButton carries the id of the new button row.
        Assert.Equal(buttonRow.Id, (int)button["responses"][0]["id"]);
        Assert.Equal("You must enter a label.", (string)unnamed["message"]);
        Assert.Equal("Panel not found.", (string)noPanel["message"]);
        Assert.Contains(slider["data"]["groups"].SelectMany(g => g["sections"]).SelectMany(s => s["buttons"]), b => (string)b["label"] == name && (string)b["icon"] == "bar-chart");
        Assert.DoesNotContain(groupsLeft, r => r.Id == group.Id);
    }

    [Fact]
    public async Task Diagnostics_lists_exceptions_and_modules_and_deletes_old_exceptions_and_sets_the_mode()
    {
        var views = await SignIn(program);

        var view = await views.Open("webconfig-manager");
        var modules = Rows(await views.Tab("webconfig-manager", "Modules"));
        // The Reinstall action of the PlcServer.Plugin row is refused with a message about its
        // resource controller. The same action with linkid=1 must answer "Module not found".
        var module = modules.Single(m => m.Fields["Module"] == "PlcServer.Plugin");
        var reinstall = await views.Call(module.Action("-Reinstall"), "linkid=" + module.Id);
        var unknown = await views.Call("webconfig-manager-Reinstall", "linkid=1");
        var daysForm = await views.Input("webconfig-manager", "DeleteOldExceptions");
        // days=0 must be refused as invalid, while 90, the form's default, must clear exceptions
        // with a toast.
        var noDays = await views.Call("webconfig-manager-DeleteOldExceptions", "", new() { ["days"] = "0" });
        var deleted = await views.Call("webconfig-manager-DeleteOldExceptions", "", new() { ["days"] = "90" });
        var modeForm = await views.Input("webconfig-manager", "ChangeMode");
        // Every field of the ChangeMode form is posted with mode 2, and the toast must name
        // Staging. Mode 0 must be refused.
        var mode = await views.Call("webconfig-manager-ChangeMode", "", new() { ["mode"] = "2", ["hourlyjobs"] = "false", ["dailyjobs"] = "false", ["sslenabled"] = "false", ["domain"] = "" });
        var noMode = await views.Call("webconfig-manager-ChangeMode", "", new() { ["mode"] = "0" });

        Assert.Equal("Instance Configuration Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "Exceptions", "Modules" }, Tabs(view));
        Assert.Contains("<th style=\"width:50px\">Total Occurences</th>", (string)view["Tabs"][0]["Content"]);
        Assert.Contains(modules, m => m.Fields["Module"] == "Selmelio.Module.SolriVan.Plugin");
        Assert.Equal("This module's resource controller is not available.", (string)reinstall["message"]);
        Assert.Equal("Module not found.", (string)unknown["message"]);
        Assert.Equal("90", (string)daysForm["fields"][0]["value"]);
        Assert.Equal("Invalid value entered.", (string)noDays["message"]);
        Assert.StartsWith("You just cleared out ", Toast(deleted));
        Assert.Equal(new[] { "mode", "hourlyjobs", "dailyjobs", "sslenabled", "domain" }, modeForm["fields"].Select(f => (string)f["variable"]));
        Assert.StartsWith("The mode has been changed to Staging.", Toast(mode));
        Assert.Equal("Sorry, that is an invalid selection.", (string)noMode["message"]);
    }

    [Fact]
    public async Task PlcServer_manager_opens_with_its_title()
    {
        var views = await SignIn(program);

        var view = await views.Open("plcserverManager");
        // The refresh answers OK and returns the view instance again with the same title.
        var refresh = await views.Call("plcserverManager-refresh");

        Assert.Equal("PLC Server Manager", (string)view["WindowTitle"]);
        // The manager opens with no tabs and only a Refresh button.
        Assert.Empty(view["Tabs"]);
        Assert.Equal(new[] { "Refresh" }, view["Buttons"].Select(b => (string)b["Label"]));
        Assert.Equal("OK", (string)refresh["status"]);
        Assert.Equal("PLC Server Manager", (string)refresh["instance"]["WindowTitle"]);
    }
}
