/*
 * Tests item fields through SignedInBackOffice calls: every field type in one datastore, lookup of
 * a datastore's id by name, pins, passwords, search fields, the item menu, window settings, image
 * alt tags and draft mode. Q builds the query and post dictionaries the calls take. Each test
 * gathers its answers first and then asserts. Missing items are probed with id 999.
 */
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

/// <summary>
/// The item fields of the back office: their types, and the actions on one field of one item.
/// Items that are written to are the datastores' own items in "spids".
/// </summary>
[Collection(PlcServerCollection.Name)]
public class ItemFieldTests(PlcServerProgram program)
{
    /// <summary>
    /// Holds 72 distinct names; one test checks the count so that a duplicate cannot produce two
    /// fields with the same name. Mixed-case names such as buttonLabel are lowercased wherever they
    /// are used.
    /// </summary>
    public static readonly string[] FieldTypes =
    {
        "text", "textarea", "textarea-small", "email", "url", "website", "youtube", "video", "label", "number", "listorder",
        "number-range", "number-selector", "number-range-with-increment", "money", "phonenumber", "slug", "date", "datetime",
        "time", "time-unit", "timezones", "toggle", "password", "file", "files", "image", "html", "html-full", "html-fullpage",
        "html-source", "html-with-upload", "html-with-upload-extra", "css", "css-plain", "css-color", "css-time", "css-trbl",
        "css-unit", "css-xy", "css-background", "css-background-size", "css-font-weight", "css-justify-content", "code-csharp",
        "code-html", "code-java", "code-javascript", "code-json", "code-mixed", "code-xml", "column-offset", "column-size",
        "constraints", "container-dimensions-large", "container-dimensions-medium", "container-dimensions-small", "country",
        "province", "province-canada", "target", "rating", "height-ratio", "fontawesome", "pid", "enum", "fieldtype", "app",
        "button", "buttonLabel", "datastore-item-field-options", "ArgyleFoxUsers",
    };

    /// <summary>
    /// ToDictionary throws on a repeated key, so each call must name each key only once.
    /// </summary>
    private static Dictionary<string, string> Q(params (string Key, string Value)[] values) => values.ToDictionary(v => v.Key, v => v.Value);

    [Fact]
    public async Task Every_field_type_is_registered_and_serialises_into_the_editor()
    {
        var office = await SignedInBackOffice.SignIn(program);
        // "ft_" is prefixed to the lowercased type, and hyphens become underscores, so
        // "number-range" gives ft_number_range and "buttonLabel" gives ft_buttonlabel.
        var fields = FieldTypes.Select(t => ("ft_" + t.ToLowerInvariant().Replace('-', '_'), t)).ToArray();
        await office.CreateDatastore("field-types", fields);

        // Id -1 asks for the editor of a new item, and refresh=1 is passed with it.
        var editor = await office.Call("edit-get", "field-types", -1, Q(("refresh", "1")));

        Assert.Equal(72, FieldTypes.Distinct().Count());
        Assert.Equal("OK", (string)editor["status"]);
        var serialised = SignedInBackOffice.EditorFields(editor);
        // Each field's serialised type is its type name in lowercase.
        Assert.All(fields, f => Assert.Equal(f.Item2.ToLowerInvariant(), (string)serialised[f.Item1]["type"]));
        Assert.Equal("search", (string)serialised["ft_country"]["domType"]);
        // The button text is the field name with its first letter capitalised.
        Assert.Equal("Ft_buttonlabel", (string)serialised["ft_buttonlabel"]["buttonText"]);
        Assert.True(serialised["ft_image"].ContainsKey("imagealttag"));
    }

    [Fact]
    public async Task A_datastore_is_made_once_by_name_and_one_field_is_read_and_pinned()
    {
        var office = await SignedInBackOffice.SignIn(program);

        // Asked twice with the same name, the lookup returns the same id, so the datastore is made
        // only once.
        var first = await office.Call("edit-get-spid-id", Q(("spid", "pin-store")));
        var again = await office.Call("edit-get-spid-id", Q(("spid", "pin-store")));
        var id = (int)first["id"];
        // x and y are written into the item fields named by xfield and yfield.
        var pinned = await office.Call("field-pin-update", "spids", id, Q(("x", "12"), ("y", "34"), ("xfield", "pinx"), ("yfield", "piny")));
        var x = await office.Call("field", "spids", id, Q(("field", "pinx")));
        var y = await office.Call("field", "spids", id, Q(("field", "piny")));
        var name = await office.Call("field", "spids", id, Q(("field", "name")));
        var missing = await office.Call("field-pin-update", "pin-store", 999, Q(("x", "1"), ("y", "1"), ("xfield", "pinx"), ("yfield", "piny")));

        Assert.True(id > 0);
        Assert.Equal(id, (int)again["id"]);
        Assert.Equal("OK", (string)pinned["status"]);
        Assert.Equal(("12", "34"), ((string)x["data"]["value"], (string)y["data"]["value"]));
        // The name field of the spids item holds the datastore's name, and its key has the form
        // "spids:<id>:name".
        Assert.Equal(("pin-store", "spids:" + id + ":name"), ((string)name["data"]["value"], (string)name["data"]["key"]));
        Assert.Equal("That item does not exist.", (string)missing["message"]);
    }

    [Fact]
    public async Task A_password_field_asks_twice_then_stores_or_clears_its_value()
    {
        var office = await SignedInBackOffice.SignIn(program);
        var id = (int)(await office.Call("edit-get-spid-id", Q(("spid", "password-store"))))["id"];
        // The extra pairs come first, then spid=spids and the field name are appended.
        Dictionary<string, string> Field(string field, params (string, string)[] more) => Q(more.Append(("spid", "spids")).Append(("field", field)).ToArray());
        // Reads the stored value straight from the calspids table rather than through the back
        // office.
        string Stored() => program.Table("calspids").Query(new() { ["id"] = id.ToString() }, 0).Single().Get("password");

        // Without a value the action answers INPUT, asking for the value and a repeat of it.
        var ask = await office.Call("af-field-password", Q(("linkid", id.ToString())), Field("password"));
        // The two values differ only in their last character, so the action refuses and nothing is
        // stored.
        var differ = await office.Call("af-field-password", Q(("linkid", id.ToString())), Field("password", ("value", "s3cret"), ("repeat", "s3cre7")));
        var set = await office.Call("af-field-password", Q(("linkid", id.ToString())), Field("password", ("value", "s3cret"), ("repeat", "s3cret")));
        var afterSet = Stored();
        // Reading a password field returns an empty value even though one is stored.
        var shown = await office.Call("field", "spids", id, Q(("field", "password")));
        var cleared = await office.Call("af-field-password-clear", Q(("linkid", id.ToString())), Field("password"));
        // The clear action refuses a field that is not a password field.
        var wrongType = await office.Call("af-field-password-clear", Q(("linkid", id.ToString())), Field("label"));

        Assert.Equal("INPUT", (string)ask["status"]);
        Assert.Equal(new[] { "value", "repeat" }, ask["input"]["fields"].Select(f => (string)f["variable"]));
        Assert.Equal("The passwords entered do not match", (string)differ["message"]);
        Assert.Equal("The password was updated successfully", (string)set["_responses"][0]["Html"]);
        Assert.Equal("s3cret", afterSet);
        Assert.Equal(("password", ""), ((string)shown["data"]["type"], (string)shown["data"]["value"]));
        Assert.Equal("The value has been cleared", (string)cleared["_responses"][0]["Html"]);
        Assert.Equal("", Stored());
        Assert.Equal("Incorrect field type", (string)wrongType["message"]);
    }

    [Fact]
    public async Task Search_fields_answer_their_matches_and_the_item_menu_its_buttons()
    {
        var office = await SignedInBackOffice.SignIn(program);
        // Only the country and fieldtype fields are searchable; the text field is used for the
        // refusal.
        await office.CreateDatastore("search-store", ("home", "country"), ("kind", "fieldtype"), ("plain", "text"));
        Task<JObject> Search(string spid, string field, string search) =>
            office.Call("af-item-search", Q(("linkid", "-1")), Q(("spid", spid), ("field", field), ("search", search)));

        var country = await Search("search-store", "home", "canada");
        // Every code- type must appear among the results, which may also hold other types.
        var kinds = await Search("search-store", "kind", "code");
        var plain = await Search("search-store", "plain", "x");
        var unknown = await Search("no-such-store", "home", "x");
        // The menu for a new item (-1) offers exactly these two buttons, in this order.
        var menu = await office.Call("af-item-menu-get", "search-store", -1);

        Assert.Equal(("CA", "Canada"), ((string)country["data"][0]["Id"], (string)country["data"][0]["Name"]));
        Assert.Subset(kinds["data"].Select(r => (string)r["Id"]).ToHashSet(), FieldTypes.Where(t => t.StartsWith("code-")).ToHashSet());
        Assert.Equal("Incorrect field type", (string)plain["message"]);
        Assert.Equal("Datastore not found.", (string)unknown["message"]);
        Assert.Equal(new[] { "af-datastore-window-color", "af-datastore-edit" }, menu["data"]["Buttons"].Select(b => (string)b["Action"]));
    }

    [Fact]
    public async Task A_datastore_is_opened_for_editing_and_its_window_settings_are_changed()
    {
        var office = await SignedInBackOffice.SignIn(program);
        var id = (int)(await office.Call("edit-get-spid-id", Q(("spid", "window-store"))))["id"];

        // The answer opens the datastore's own item in spids, with the id looked up before.
        var edit = await office.Call("af-datastore-edit", "window-store", -1);
        var form = await office.Call("af-datastore-window-color", "window-store", -1);
        // The color is posted as "3" and read back by name as "green".
        var saved = await office.Call("af-datastore-window-color", "window-store", -1, post: Q(("label", "Window Store"), ("color", "3"), ("icon", "star")));
        var editor = await office.Call("edit-get", "window-store", -1);
        var unknown = await office.Call("af-datastore-edit", "no-such-store", -1);

        Assert.Equal(("Edit", "spids", id), ((string)edit["_responses"][0]["type"], (string)edit["_responses"][0]["Spid"], (int)edit["_responses"][0]["Id"]));
        Assert.Equal("INPUT", (string)form["status"]);
        Assert.Equal(new[] { "label", "color", "icon" }, form["input"]["fields"].Select(f => (string)f["variable"]));
        Assert.Equal(new[] { "Toast", "EditorRefresh" }, saved["_responses"].Select(r => (string)r["type"]));
        Assert.Equal(("Window Store", "green", "star"), ((string)editor["data"]["label"], (string)editor["data"]["color"], (string)editor["data"]["icon"]));
        Assert.Equal("Datastore not found.", (string)unknown["message"]);
    }

    [Fact]
    public async Task An_image_field_asks_for_its_alt_tag_then_keeps_it()
    {
        var office = await SignedInBackOffice.SignIn(program);
        var id = (int)(await office.Call("edit-get-spid-id", Q(("spid", "alt-tag-store"))))["id"];

        // Without an alttag the action answers INPUT.
        var ask = await office.Call("image-alt-tag-edit", "spids", id, Q(("field", "imageurl")));
        var set = await office.Call("image-alt-tag-edit", "spids", id, Q(("field", "imageurl")), Q(("alttag", "A red press")));
        var shown = await office.Call("field", "spids", id, Q(("field", "imageurl")));
        var wrongType = await office.Call("image-alt-tag-edit", "spids", id, Q(("field", "label")));

        Assert.Equal(("INPUT", "alttag"), ((string)ask["status"], (string)ask["input"]["fields"][0]["variable"]));
        Assert.Equal("A red press", (string)set["data"]);
        Assert.Equal(("image", "A red press"), ((string)shown["data"]["type"], (string)shown["data"]["imagealttag"]));
        Assert.Equal("Incorrect field type", (string)wrongType["message"]);
    }

    [Fact]
    public async Task A_field_in_draft_mode_keeps_updates_aside_until_they_are_sent_live()
    {
        var office = await SignedInBackOffice.SignIn(program);
        var id = (int)(await office.Call("edit-get-spid-id", Q(("spid", "draft-store"))))["id"];
        var field = Q(("field", "teaser"));
        async Task<JToken> Read() => (await office.Call("field", "spids", id, field))["data"];

        // A live value is set before draft mode is enabled, so that the copy into the draft can be
        // seen.
        await office.Call("update", "spids", id, post: Q(("field", "teaser"), ("value", "live text")));
        // Enabling draft mode copies the live value into draftValue.
        var on = await office.Call("update-draft-mode", "spids", id, Q(("field", "teaser"), ("active", "1")));
        var copied = await Read();
        // While the field is in draft mode, an update changes only draftValue.
        await office.Call("update", "spids", id, post: Q(("field", "teaser"), ("value", "draft text")));
        var drafted = await Read();
        var ask = await office.Call("datastoreitem-field-draft-to-live-input", "spids", id, field);
        // With sure=0 the request is cancelled and nothing is published.
        var cancelled = await office.Call("datastoreitem-field-draft-to-live", "spids", id, Q(("field", "teaser"), ("sure", "0")));
        // With sure=1 the draft becomes the live value and draft mode is switched off.
        var live = await office.Call("datastoreitem-field-draft-to-live", "spids", id, Q(("field", "teaser"), ("sure", "1")));
        var published = await Read();
        var missing = await office.Call("update-draft-mode", "draft-store", 999, Q(("field", "teaser"), ("active", "1")));

        Assert.Contains("You have enabled Draft mode on this field.", (string)on["_responses"][0]["Html"]);
        Assert.Equal(("live text", true, "live text"), ((string)copied["value"], (bool)copied["isInDraftMode"], (string)copied["draftValue"]));
        Assert.Equal(("live text", "draft text"), ((string)drafted["value"], (string)drafted["draftValue"]));
        Assert.Equal("sure", (string)ask["data"]["fields"][0]["variable"]);
        Assert.Equal(new[] { "0", "1" }, ask["data"]["fields"][0]["options"].Select(o => (string)o["value"]));
        Assert.Equal("Cancelled.", (string)cancelled["message"]);
        Assert.Equal("OK", (string)live["status"]);
        Assert.Equal(("draft text", false), ((string)published["value"], (bool)published["isInDraftMode"]));
        Assert.Equal("That item does not exist.", (string)missing["message"]);
    }
}
