/*
 * Exercises the back office's file actions through BackOfficeFiles: folders under
 * /files/public-files, uploads sent directly or by a code from do-upload, search, trash, and
 * uploads or attachments into fields of the cms-settings item. Answers give site paths, and
 * cms.Local maps them to files on disk so that the bytes can be compared. Names are turned into
 * lowercase, hyphenated path parts, so "Annual Reports" becomes annual-reports and "Press
 * Notes.txt" becomes press-notes.txt. Each test signs in anew.
 */
using System.Text;
using Newtonsoft.Json.Linq;

namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class FilesTests(PlcServerProgram program)
{
    /// <summary>
    /// These are the bytes compared back after uploads and trashing. They also serve as non-image
    /// content for the image field.
    /// </summary>
    private static readonly byte[] Text = Encoding.UTF8.GetBytes("hello world");

    [Fact]
    public async Task Folders_are_made_under_the_public_files_and_listed()
    {
        var cms = await BackOfficeFiles.SignIn(program);

        // Called without a name, the action answers INPUT and asks for the name.
        var input = await cms.Json("file-browser-folder-create", "rootfolder=/files/public-files");
        var created = await cms.Json("file-browser-folder-create", "rootfolder=/files/public-files&name=Annual Reports");
        // This second folder action takes "folder" where the first takes "rootfolder".
        var other = await cms.Json("folders-create", "folder=/files/public-files&name=plc-manuals");
        var listing = await cms.Json("file-browser-folder", "folder=/files/public-files");
        // A path using ".." is refused, and no folder is made on disk.
        var outside = await cms.Json("folders-create", "folder=/files/public-files/..&name=escaped");
        // A folder outside /files/public-files is refused with the same message.
        var elsewhere = await cms.Json("file-browser-folder", "folder=/files/other");

        Assert.Equal(("INPUT", "name"), ((string)input["status"], (string)input["input"]["fields"][0]["variable"]));
        Assert.Equal("/files/public-files/annual-reports", (string)created["data"]);
        Assert.Equal("OK", (string)other["status"]);
        var subfolders = listing["data"]["subfolders"].Select(f => (string)f["path"]).ToArray();
        Assert.Contains("/files/public-files/annual-reports", subfolders);
        Assert.Contains("/files/public-files/plc-manuals", subfolders);
        Assert.Equal("That folder is not available for browsing.", (string)outside["message"]);
        Assert.Equal("That folder is not available for browsing.", (string)elsewhere["message"]);
        Assert.False(Directory.Exists(cms.Local("/files/public-files/escaped")));
    }

    [Fact]
    public async Task Files_are_uploaded_into_a_folder_found_by_search_and_trashed()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        // The folder is not made beforehand; the first upload into it yields a path under it.
        const string folder = "/files/public-files/uploads-test";

        // The input's file field names do-upload as its action: a file is uploaded first, and its
        // code is then posted.
        var input = await cms.Json("file-browser-upload-input", "url=" + folder);
        var direct = await cms.Json("file-browser-upload", "url=" + folder, BackOfficeFiles.File("file1", "Press Notes.txt", Text));
        // do-upload answers a code in "value", and that code is posted under file1 in place of the
        // file's content.
        var code = (string)(await cms.Json("do-upload", "", BackOfficeFiles.File("file", "report.txt", Text)))["value"];
        var byCode = await cms.Json("file-browser-upload", "url=" + folder, BackOfficeFiles.Form(("file1", code)));
        // A code that no upload produced is answered with "Upload not found".
        var unknownCode = await cms.Json("file-browser-upload", "url=" + folder, BackOfficeFiles.Form(("file1", "no-such-code")));
        // Searching for "NOTES" finds press-notes.txt, so the search ignores case; report.txt does
        // not match.
        var found = await cms.Json("file-browser-folder-search", "", BackOfficeFiles.Form(("folder", folder), ("search", "NOTES")));
        // The trashed file is moved to /files/trash under the same name with its bytes unchanged,
        // and only report.txt is left in the folder.
        var trashed = await cms.Json("folders-file-trash", "url=" + folder + "/press-notes.txt");
        var after = await cms.Json("file-browser-folder", "folder=" + folder);

        Assert.Equal(("file1", "do-upload"), ((string)input["data"]["fields"][0]["variable"], (string)input["data"]["fields"][0]["action"]));
        Assert.Equal(folder + "/press-notes.txt", (string)direct["data"]);
        Assert.Equal(folder + "/report.txt", (string)byCode["data"]);
        Assert.Equal("Upload not found", (string)unknownCode["message"]);
        Assert.Equal(new[] { "press-notes.txt" }, found["data"]["files"].Select(f => (string)f["name"]));
        Assert.Equal("OK", (string)trashed["status"]);
        Assert.Equal(new[] { "report.txt" }, after["data"]["files"].Select(f => (string)f["name"]));
        Assert.Equal(Text, File.ReadAllBytes(cms.Local("/files/trash/press-notes.txt")));
    }

    [Fact]
    public async Task A_field_upload_stores_the_file_and_sets_the_field()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        // The item is a query string naming the cms-settings item, with the same shape as the
        // spid=cms-settings&linkid=999 literal used below; fields are appended to it with
        // "&field=".
        var item = await cms.SettingsItem();

        var input = await cms.Json("field-upload-input", item + "&field=manual");
        // The file is stored in a folder named after the spid, /files/public-files/cms-settings,
        // and the field is set to its path.
        var upload = await cms.Json("field-upload", item + "&field=manual", BackOfficeFiles.File("file1", "Manual.txt", Text));
        // No item is expected with id 999, so the upload is refused.
        var missing = await cms.Json("field-upload", "spid=cms-settings&linkid=999&field=manual", BackOfficeFiles.File("file1", "Manual.txt", Text));

        Assert.Equal(("Upload a file", "Manual", "file1"), ((string)input["data"]["title"], (string)input["data"]["fields"][0]["question"], (string)input["data"]["fields"][0]["variable"]));
        Assert.Equal("/files/public-files/cms-settings/manual.txt", (string)upload["data"]);
        Assert.Equal("/files/public-files/cms-settings/manual.txt", await cms.Value(item, "manual"));
        Assert.Equal(Text, File.ReadAllBytes(cms.Local("/files/public-files/cms-settings/manual.txt")));
        Assert.Equal("That item does not exist.", (string)missing["message"]);
    }

    [Fact]
    public async Task An_upload_to_an_image_field_keeps_images_and_refuses_other_content()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var item = await cms.SettingsItem();

        // A 40 by 30 PNG is kept at its size and becomes the value of thumburl.
        var image = await cms.Json("upload", item + "&field=thumburl", BackOfficeFiles.File("file", "Logo.png", BackOfficeFiles.Png(40, 30)));
        // Text bytes under a .png name are refused. The file is not written, and the field keeps
        // the logo.
        var fake = await cms.Json("upload", item + "&field=thumburl", BackOfficeFiles.File("file", "fake.png", Text));

        Assert.Equal("/files/public-files/cms-settings/logo.png", (string)image["value"]);
        Assert.Equal((40, 30), BackOfficeFiles.Size(File.ReadAllBytes(cms.Local("/files/public-files/cms-settings/logo.png"))));
        Assert.Equal("ERROR", (string)fake["status"]);
        Assert.Contains("not a valid image file", (string)fake["message"]);
        Assert.False(File.Exists(cms.Local("/files/public-files/cms-settings/fake.png")));
        Assert.Equal("/files/public-files/cms-settings/logo.png", await cms.Value(item, "thumburl"));
    }

    [Fact]
    public async Task Files_are_attached_to_a_field_from_the_browser_or_an_upload()
    {
        var cms = await BackOfficeFiles.SignIn(program);
        var item = await cms.SettingsItem();
        // The file is uploaded first so that attach-file has a file to point at.
        await cms.Json("file-browser-upload", "url=/files/public-files/attach-test", BackOfficeFiles.File("file1", "sheet.txt", Text));

        // Attaching sets the field to the existing file's path and does not copy the file into the
        // item's folder.
        var attached = await cms.Json("attach-file", item + "&field=datasheet&type=file&url=/files/public-files/attach-test/sheet.txt");
        // The overlay reports the field's current value and the item's folder, which is where new
        // uploads go.
        var overlay = await cms.Json("attach-overlay", item + "&field=datasheet&type=file");
        // A path with no file behind it is refused, and the field keeps sheet.txt.
        var notThere = await cms.Json("attach-file", item + "&field=datasheet&type=file&url=/files/public-files/attach-test/none.txt");
        // Unlike attach-file, attach-upload stores the file in the item's folder and sets leaflet
        // to that path.
        var uploaded = await cms.Json("attach-upload", item + "&field=leaflet&type=file", BackOfficeFiles.File("file", "leaflet.txt", Text));

        Assert.Equal("/files/public-files/attach-test/sheet.txt", (string)attached["value"]);
        Assert.Equal(("datasheet", "file", "/files/public-files/attach-test/sheet.txt", "/files/public-files/cms-settings"),
            ((string)overlay["data"]["field"], (string)overlay["data"]["type"], (string)overlay["data"]["value"], (string)overlay["data"]["folder"]));
        Assert.Equal("That file was not found.", (string)notThere["message"]);
        Assert.Equal("/files/public-files/attach-test/sheet.txt", await cms.Value(item, "datasheet"));
        Assert.Equal("/files/public-files/cms-settings/leaflet.txt", (string)uploaded["value"]);
        Assert.Equal("/files/public-files/cms-settings/leaflet.txt", await cms.Value(item, "leaflet"));
    }

    [Fact]
    public async Task The_connector_hands_the_request_to_its_hook()
    {
        var cms = await BackOfficeFiles.SignIn(program);

        // Only the item's query string is sent, and the answer echoes the action's name.
        var answer = await cms.Json("connector", await cms.SettingsItem());

        Assert.Equal(("connector", "OK"), ((string)answer["action"], (string)answer["status"]));
    }
}
