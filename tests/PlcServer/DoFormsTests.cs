/*
 * Drives the back office form modules through BackOfficeViews, all against one running program. A
 * form's id becomes the form manager's appid, and a field's id becomes the field manager's appid,
 * so each test builds its forms and fields before it opens the next manager. Each test opens a
 * manager view and calls its actions with query strings and form values. It then scrapes the tab
 * HTML into rows and asserts everything at the end. Toggles and Columns read toggle states and
 * header positions out of that markup with regular expressions. The remaining tests cover the
 * selector datastores, the ownership of an upload, the editor stylesheet and the rebuilt script
 * bundle.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static Tests.PlcServer.BackOfficeViews;

namespace Tests.PlcServer;

/// <summary>
/// The forms and inputs of the back office (the Do module): its three managers, its editors and
/// field types, its uploads, stylesheet and scripts, used by a signed-in user.
/// </summary>
[Collection(PlcServerCollection.Name)]
public class DoFormsTests(PlcServerProgram program)
{
    /// <summary>
    /// View names. An action is addressed by appending a suffix such as "-CreateForm", "-toggle" or
    /// "-table-sort" to one of them.
    /// </summary>
    private const string FormsManager = "do-forms-manager";
    private const string FormManager = "do-form-manager";
    private const string FieldManager = "do-form-field-manager";

    /// <summary>
    /// Posts the create action with a width and column count of 0. The reply's single "responses"
    /// entry carries the new form's id. For such a form, TestForm then reports a width of 900 and 2
    /// columns.
    /// </summary>
    private static Task<JObject> CreateForm(BackOfficeViews views, string title) =>
        views.Call(FormsManager + "-CreateForm", "", new() { ["name"] = title, ["width"] = "0", ["numberofcolumns"] = "0", ["body"] = "Fill in every shift." });

    /// <summary>
    /// A new form of the Forms Manager with the fields made by its Form Manager; the form's id.
    /// </summary>
    private static async Task<int> CreateForm(BackOfficeViews views, string title, params string[] questions)
    {
        // Each manager view is opened before its actions are called, the same order the tests
        // follow.
        await views.Open(FormsManager);
        var id = (int)(await CreateForm(views, title))["responses"].Single()["id"];
        await views.Open(FormManager, "appid=" + id);
        foreach (var question in questions)
        {
            // Each question becomes a field of type 0, two columns wide, not required, with the
            // default value "none". The form manager test reads these values back from TestForm.
            await views.Call(FormManager + "-CreateField", "appid=" + id, new()
            {
                ["name"] = question, ["fieldtype"] = "0", ["numberofcolumns"] = "2", ["required"] = "0", ["defaultvalue"] = "none", ["placeholder"] = "Type here"
            });
        }
        return id;
    }

    /// <summary>
    /// The states of the row's toggles, in the order of their columns.
    /// </summary>
    private static string[] Toggles(TableRow row) => Regex.Matches(row.Html, "data-checked=\"(\\w+)\"").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>
    /// Header texts in document order, so IndexOf gives the column number the toggle action
    /// expects. A header holding nested tags does not match and is skipped, which shifts later
    /// indexes, and a missing header gives -1.
    /// </summary>
    private static List<string> Columns(string html) => Regex.Matches(html, "<th[^>]*>([^<]*)</th>").Select(m => m.Groups[1].Value).ToList();

    [Fact]
    public async Task Forms_manager_creates_a_form_opens_its_editor_lists_it_and_tests_it()
    {
        var views = await SignIn(program);
        var title = Unique("Intake");

        var view = await views.Open(FormsManager);
        var form = await views.Input(FormsManager, "CreateForm");
        var created = await CreateForm(views, title);
        var id = (int)created["responses"].Single()["id"];
        // This row is read before any field exists, so its field count is "0". The row read after
        // Shift is added shows "1".
        var empty = Row(await views.Tab(FormsManager, "Forms"), "Title", title);
        await views.Open(FormManager, "appid=" + id);
        await views.Call(FormManager + "-CreateField", "appid=" + id, new() { ["name"] = "Shift", ["fieldtype"] = "0", ["placeholder"] = "Type here" });
        var row = Row(await views.Tab(FormsManager, "Forms"), "Title", title);
        // TestForm is addressed by the row id taken from the listing, and the assertions check
        // that it equals the created id.
        var test = await views.Input(FormsManager, "TestForm", "linkid=" + row.Id);

        Assert.Equal("Modal Forms Manager", (string)view["WindowTitle"]);
        Assert.Equal(new[] { "Forms" }, Tabs(view));
        Assert.Equal(FormsManager + "-CreateForm", Button(view, "Create Form"));
        Assert.Equal(new[] { "name", "width", "numberofcolumns", "body" }, form["fields"].Select(f => (string)f["variable"]));
        // The two objects are compared as JSON text, so the reply has to hold spid, id and type in
        // exactly this order.
        Assert.Equal(new JObject { ["spid"] = "do-forms", ["id"] = id, ["type"] = "edit" }.ToString(), created["responses"].Single().ToString());
        Assert.Equal((id, "0", "1"), (row.Id, empty.Fields["# of Fields"], row.Fields["# of Fields"]));
        Assert.Equal(FormsManager + "-TestForm", row.Action("-TestForm"));
        Assert.Equal((title, "Fill in every shift.", 900, 2), ((string)test["title"], (string)test["body"], (int)test["width"], (int)test["numberOfColumns"]));
        Assert.Equal(("Shift", "Type here"), ((string)test["fields"].Single()["question"], (string)test["fields"][0]["placeholder"]));
    }

    [Fact]
    public async Task Form_manager_creates_fields_toggles_and_sorts_them_and_tests_the_form()
    {
        var views = await SignIn(program);
        var id = await CreateForm(views, Unique("Handover"), "Colour", "Size");
        var q = "appid=" + id;

        var view = await views.Open(FormManager, q);
        var input = await views.Input(FormManager, "CreateField", q);
        var html = await views.Tab(FormManager, "Field", q);
        var (colour, size) = (Row(html, "Question/Label", "Colour").Id, Row(html, "Question/Label", "Size").Id);
        // The column index comes from the header list, so one call turns Required? on for Colour
        // and the next turns Enabled? off for Size.
        await views.Call(FormManager + "-toggle", $"{q}&tab=Field&column={Columns(html).IndexOf("Required?")}&linkid={colour}&active=1");
        await views.Call(FormManager + "-toggle", $"{q}&tab=Field&column={Columns(html).IndexOf("Enabled?")}&linkid={size}&active=0");
        // beforeid=0 moves Size ahead of every other row, which gives the order Size, Colour
        // asserted below.
        var sorted = await views.Call(FormManager + "-table-sort", $"{q}&tab=Field&linkid={size}&beforeid=0");
        var after = Rows(await views.Tab(FormManager, "Field", q));
        // Size was disabled, so TestForm returns Colour as its only field.
        var test = await views.Input(FormManager, "TestForm", q);

        Assert.Equal(new[] { "Field" }, Tabs(view));
        Assert.Equal(new[] { "Create Field", "Refresh", "Test" }, view["Buttons"].Select(b => (string)b["Label"]).Order());
        Assert.Equal(new[] { "name", "fieldtype", "numberofcolumns", "required", "defaultvalue", "placeholder" }, input["fields"].Select(f => (string)f["variable"]));
        Assert.Equal(new[] { "Enabled?", "Required?" }, Columns(html).Where(c => c.EndsWith("?")));
        Assert.Equal(new[] { "Colour", "Size" }, Rows(html).Select(r => r.Fields["Question/Label"]));
        Assert.Equal("OK", (string)sorted["status"]);
        Assert.Equal(new[] { size, colour }, after.Select(r => r.Id));
        // The headers run Enabled? then Required?. Size, now first, reads false, false (disabled,
        // not required). Colour reads true, true (enabled, required switched on).
        Assert.Equal(new[] { "false", "false", "true", "true" }, Toggles(after[0]).Concat(Toggles(after[1])));
        var field = (JObject)test["fields"].Single();
        // A field's variable is "F" followed by its id, and its value is the "none" default set by
        // the helper.
        Assert.Equal(("Colour", "F" + colour, true, 2, "none"), ((string)field["question"], (string)field["variable"], (bool)field["isRequired"], (int)field["columns"], (string)field["value"]));
    }

    [Fact]
    public async Task Form_field_manager_creates_edits_toggles_sorts_and_deletes_options()
    {
        var views = await SignIn(program);
        var form = await CreateForm(views, Unique("Colours"), "Colour");
        var field = Rows(await views.Tab(FormManager, "Field", "appid=" + form)).Single().Id;
        var q = "appid=" + field;

        var view = await views.Open(FieldManager, q);
        var input = await views.Input(FieldManager, "CreateOption", q);
        foreach (var (label, value) in new[] { ("Red", "r"), ("Blue", "b"), ("Green", "g"), ("Grey", "y") })
            await views.Call(FieldManager + "-CreateOption", q, new() { ["name"] = label, ["value_"] = value });
        var html = await views.Tab(FieldManager, "Options", q);
        var (red, blue, green, grey) = (Row(html, "Label", "Red"), Row(html, "Label", "Blue"), Row(html, "Label", "Green"), Row(html, "Label", "Grey"));
        // edit-get and update are the generic editor calls, addressed by datastore and item id.
        // The editor is read first, so it still shows Blue before the rename to Navy.
        var editor = await views.Call("edit-get", "spid=do-forms-fields-options&linkid=" + blue.Id);
        await views.Call("update", "spid=do-forms-fields-options&linkid=" + blue.Id, new() { ["field"] = "name", ["value"] = "Navy" });
        await views.Call(FieldManager + "-toggle", $"{q}&tab=Options&column={Columns(html).IndexOf("Enabled?")}&linkid={red.Id}&active=0");
        // Green is moved ahead of every other option.
        await views.Call(FieldManager + "-table-sort", $"{q}&tab=Options&linkid={green.Id}&beforeid=0");
        // The delete action name is taken from the row's own delete button, and sure=1 confirms
        // the removal.
        var deleted = await views.Call(grey.Action("-delete-button"), $"spid=do-forms-fields-options&linkid={grey.Id}&fromtab=Options&sure=1");
        var after = Rows(await views.Tab(FieldManager, "Options", q));
        var test = await views.Input(FormManager, "TestForm", "appid=" + form);

        Assert.Equal(("Colour", "Modal Form Field Manager"), ((string)view["WindowTitle"], (string)view["WindowSubTitle"]));
        Assert.Equal(new[] { "Options" }, Tabs(view));
        Assert.Equal(new[] { "name", "value_" }, input["fields"].Select(f => (string)f["variable"]));
        Assert.Equal(new[] { ("Red", "r"), ("Blue", "b"), ("Green", "g"), ("Grey", "y") }, Rows(html).Select(r => (r.Fields["Label"], r.Fields["Value"])));
        Assert.Contains($"data-edit-button data-spid=\"do-forms-fields-options\" data-id=\"{blue.Id}\"", blue.Html);
        Assert.Equal("Blue", (string)editor["data"]["name"]);
        Assert.Equal("OK", (string)deleted["status"]);
        // Grey is gone and Green leads. Red stays listed with its toggle off, and Blue now reads
        // Navy.
        Assert.Equal(new[] { ("Green", "true"), ("Red", "false"), ("Navy", "true") }, after.Select(r => (r.Fields["Label"], Toggles(r).Single())));
        // Red is disabled, so TestForm offers only Green and Navy, in the sorted order.
        Assert.Equal(new[] { "Green", "Navy" }, test["fields"].Single()["options"].Select(o => (string)o["label"]));
    }

    [Fact]
    public async Task The_form_editors_hold_their_fields_and_the_form_selectors_find_forms_fields_and_options()
    {
        var views = await SignIn(program);
        var title = Unique("Audit");
        var form = await CreateForm(views, title, "Outcome");
        var field = Rows(await views.Tab(FormManager, "Field", "appid=" + form)).Single().Id;
        await views.Open(FieldManager, "appid=" + field);
        await views.Call(FieldManager + "-CreateOption", "appid=" + field, new() { ["name"] = "Passed", ["value_"] = "p" });
        var option = Rows(await views.Tab(FieldManager, "Options", "appid=" + field)).Single().Id;
        var office = await SignedInBackOffice.SignIn(program);
        var store = Unique("form-links");
        // A datastore with three link fields, one per selector type, so each selector can be
        // searched on its own.
        await office.CreateDatastore(store, ("form", "do-forms-selector"), ("field", "do-forms-fields-selector"), ("option", "do-forms-fields-options-selector"));

        var editors = new Dictionary<string, JObject>();
        foreach (var (spid, id) in new[] { ("do-forms", form), ("do-forms-fields", field), ("do-forms-fields-options", option) })
            editors[spid] = await office.Call("edit-get", spid, id);
        // Reads the new datastore's editor fields with id -1 and refresh=1, and keys them by field
        // name for the type checks below.
        var links = SignedInBackOffice.EditorFields(await office.Call("edit-get", store, -1, new() { ["refresh"] = "1" }));
        // Searches one link field and returns the name of the single result that starts with this
        // test's unique title. Single throws when none or several match.
        async Task<string> Found(string name, string search) =>
            (string)(await office.Call("af-item-search", new() { ["linkid"] = "-1" }, new() { ["spid"] = store, ["field"] = name, ["search"] = search }))["data"].Single(r => r["Name"].ToString().StartsWith(title))["Name"];

        // Lists one editor tab's fields as name:type, in order, so both the set and the order of
        // fields are checked.
        string Tab(string spid, string tab) => string.Join(",", BackOfficeRequests.Fields(editors[spid], tab).Select(f => f.Key + ":" + f.Value["type"]));
        Assert.Equal("manager:app", Tab("do-forms", "Manager"));
        Assert.Equal("active:toggle,name:text,body:html-full,width:number-selector,numberofcolumns:number-selector,method:enum", Tab("do-forms", "Properties"));
        Assert.Equal("manager:app", Tab("do-forms-fields", "Manager"));
        Assert.Equal("active:toggle,required:toggle,name:text,fieldtype:enum,placeholder:text,numberofcolumns:number-selector,defaultvalue:text", Tab("do-forms-fields", "Properties"));
        Assert.Equal("active:toggle,name:text,value_:text", Tab("do-forms-fields-options", "Properties"));
        Assert.Equal(new[] { "do-forms-selector", "do-forms-fields-selector", "do-forms-fields-options-selector" }, new[] { "form", "field", "option" }.Select(f => (string)links[f]["type"]));
        Assert.Equal(title, await Found("form", title));
        // Field results read as form title, form id in parentheses, then the question. Option
        // results add the option label. The lowercase searches still match "Outcome" and "Passed".
        Assert.Equal($"{title} ({form}) > Outcome", await Found("field", "outcome"));
        Assert.Equal($"{title} ({form}) > Outcome > Passed", await Found("option", "passed"));
    }

    [Fact]
    public async Task A_back_office_upload_is_stored_for_its_user_and_another_user_cannot_claim_it()
    {
        var files = await BackOfficeFiles.SignIn(program);
        var other = BackOfficeRequests.NewEmail();
        // The admin session adds the second user, who then signs in with its own password to get a
        // separate session id.
        await new BackOfficeRequests(program, await program.SignIn()).AddUser(other, "other-secret");
        var otherFiles = new BackOfficeFiles(program, (string)(await program.Authenticate(other, "other-secret"))["sid"]);
        var name = Unique("shift-notes");

        // A multipart upload by the first user. The reply's value is a 32-character key, and the
        // file lands in the temp do-uploads folder checked below.
        var upload = await files.Json("do-upload", "", BackOfficeFiles.File("file", name + ".txt", "notes"u8.ToArray()));
        // The second user offers the first user's key as its own upload, and the claim is refused
        // with "Uploads not found".
        var claimed = await otherFiles.Json("file-browser-upload", "url=/files/public-files/claims", BackOfficeFiles.Form(("file1", (string)upload["value"])));

        Assert.Equal(32, ((string)upload["value"]).Length);
        Assert.True(File.Exists(files.Local($"/files/temp/do-uploads/argylefox/{name}.txt")));
        Assert.Equal("Uploads not found", (string)claimed["message"]);
    }

    [Fact]
    public async Task The_editor_stylesheet_is_empty_css_and_the_script_bundle_lists_the_do_scripts()
    {
        var views = await SignIn(program);
        // Fetched directly over HTTP, the editor stylesheet has to come back as text/css with an
        // empty body.
        var css = await program.Http.GetAsync("remote/?action=do-tinymce-css");
        await views.Open("pages3-javascript-manager");
        // The rebuild writes merged.min.js under wwwroot/js, which is read from disk. It has to
        // reference jquery.do3.js and not jquery.do2.js.
        var rebuilt = await views.Call("pages3-javascript-manager-RebuildJavascript");
        var bundle = File.ReadAllText(Path.Combine(program.Folder, "wwwroot", "js", "merged.min.js"));

        Assert.Equal(("text/css", ""), (css.Content.Headers.ContentType.MediaType, await css.Content.ReadAsStringAsync()));
        Assert.Equal("OK", (string)rebuilt["status"]);
        Assert.Contains("/functions/modules/do/sections/js/jquery.do3.js", bundle);
        Assert.DoesNotContain("/functions/modules/do/sections/js/jquery.do2.js", bundle);
    }
}
