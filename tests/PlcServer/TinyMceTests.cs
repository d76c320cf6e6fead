namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class TinyMceTests(PlcServerProgram program)
{
    [Fact]
    public async Task The_editor_window_of_an_html_field_is_a_page_and_other_fields_have_none()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var item = await cms.SettingsItem();

        var window = await cms.Send("tinymce-window", item + "&field=body");
        var wrong = await cms.Json("tinymce-window", item + "&field=name");

        Assert.Equal("text/html", window.Content.Headers.ContentType.MediaType);
        Assert.StartsWith("<!DOCTYPE html>", await window.Content.ReadAsStringAsync());
        Assert.Equal("Wrong field type", (string)wrong["message"]);
    }

    [Fact]
    public async Task The_editor_css_of_a_field_holds_the_site_font_styles()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        await cms.Json("first-run");

        var css = await cms.Send("edit-field-css", await cms.SettingsItem() + "&field=body");

        Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
        var text = await css.Content.ReadAsStringAsync();
        Assert.Contains("h1{font-size:32px;}", text);
        Assert.Contains("p{font-size:14px;}", text);
    }

    /// <summary>
    /// The spell checker reads a Hunspell dictionary from the site's folder
    /// /functions/modules/core/dictionary; Debian's hunspell-en-us gives it.
    /// </summary>
    [Fact]
    public async Task The_spell_checker_names_each_misspelled_word_with_suggestions()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var folder = cms.Local("/functions/modules/core/dictionary");
        Directory.CreateDirectory(folder);
        File.Copy("/usr/share/hunspell/en_US.dic", Path.Combine(folder, "en-US.dic"), true);
        File.Copy("/usr/share/hunspell/en_US.aff", Path.Combine(folder, "en-US.aff"), true);

        var answer = await cms.Json("tinymce-spellchecker", "", BackOfficeFiles.Form(("method", "spellcheck"), ("text", "The presss sends a helo, a helo and 2nd TELEGRAMM.")));

        var words = (Newtonsoft.Json.Linq.JObject)answer["words"];
        Assert.Equal(new[] { "presss", "helo" }, words.Properties().Select(p => p.Name));
        Assert.Contains("press", words["presss"].Select(s => (string)s));
        Assert.InRange(words["presss"].Count(), 1, 3);
        // A word met twice gets its suggestions twice.
        var helo = words["helo"].Select(s => (string)s).ToArray();
        Assert.Equal(6, helo.Length);
        Assert.Equal(helo.Take(3), helo.Skip(3));
    }

    [Fact]
    public async Task A_tool_window_opens_by_its_type()
    {
        var cms = await BackOfficeFiles.SignIn(program);

        var window = await cms.Json("tool-window-open", "type=LIVE-VIEW");
        var unknown = await cms.Json("tool-window-open", "type=no-such-window");

        Assert.Equal(("live-view", "Live View", "full"), ((string)window["data"]["type"], (string)window["data"]["name"], (string)window["data"]["windowMode"]));
        Assert.Equal("That tool window is not available. type=no-such-window", (string)unknown["message"]);
    }
}
