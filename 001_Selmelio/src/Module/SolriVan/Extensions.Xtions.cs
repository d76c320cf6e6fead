/*
 * Extension methods that attach a shared ArgyleFox service object to CMS datastores, datastore
 * items and table columns. The service is created lazily once and shared by every caller. Two
 * static caches hold per-item field collections (keyed by spid and id) and per-datastore tab sets
 * (keyed by datastore id). An item update runs a permission check, input checks and field
 * resolution, then a DatastoreItemUpdateRequest, and finally writes a log entry. Uploads and URL
 * imports first store a file under the public-files folder and then write its path into an item
 * field.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Selmelio.Module.Images;

using Selmelio.Module.SolriVan;
using Selmelio.Module.FontAwesome;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS.Views;
using Selmelio.Module.Logs;
using Selmelio.Module.Do;
using Selmelio.Module.Do.Fields;

namespace Selmelio.Module.SolriVan;

// Fields
public static partial class APIExtensions
{
    /// <summary>
    /// Shared by all websites and threads, and null until the first ArgyleFoxAPI call. The instance
    /// is built from the website passed on that first call, and later calls return it whatever
    /// website they pass.
    /// </summary>
    private static ArgyleFox API = null;
    private static object APIInitializationLocker = new object();
    public static ArgyleFox ArgyleFoxAPI(this iWebsite website)
    {
        // Fast path without locking once the instance exists.
        if (API != null)
            return API;

        lock (APIInitializationLocker)
        {
            // Checked again inside the lock, because another thread may have created the instance
            // while this one waited; without this check a second instance could overwrite the
            // first.
            if (API != null)
                return API;

            // The assignment expression both stores the new instance and returns it.
            return API = new ArgyleFox(website);
        }
    }
}

// Datastore Items
public static partial class APIExtensions
{
    /// <summary>
    /// The anchor carries data-edit-button, data-spid and data-id attributes, and its inner text is
    /// whatever labelGetter returns for the item.
    /// </summary>
    public static string ToEditLink<T>(this T item, Func<T, string> labelGetter) where T : OfItem
    {
        return $"<a data-edit-button data-spid=\"{item.GetSpid()}\" data-id=\"{item.Id}\">{labelGetter(item)}</a>";
    }

    /// <summary>
    /// Looks up the permission record by spid and id and returns false when there is none;
    /// permissions is set only through that call.
    /// </summary>
    public static bool GetPermissions(this DatastoreItem item, iWebsite website, out Permission permissions)
    {
        return website.ArgyleFoxAPI().Permissions.Get(item.Spid, item.Id, out permissions);
    }
    public static void AddSecurityRole<T>(this OfItem item) where T : Role
    {
        // Adds the role only when a role of type T is registered; GetOrCreate makes a permission
        // record for the item if it has none, and nothing happens when T isn't found.
        if (item.WEBSITE.ArgyleFoxAPI().Roles.Get<T>(out T role))
            item.WEBSITE.ArgyleFoxAPI().Permissions.GetOrCreate(item.DatastoreItem.Spid, item.Id).Roles.Add(role);
    }
    public static bool RemoveSecurityRole<T>(this OfItem item) where T : Role
    {
        // Returns true when T isn't registered, since there is nothing to remove, or when the
        // removal succeeds; short-circuiting means no permission record is created in the first
        // case, and the removal error text is discarded.
        return (item.WEBSITE.ArgyleFoxAPI().Roles.Get<T>(out T role) == false || item.WEBSITE.ArgyleFoxAPI().Permissions.GetOrCreate(item.DatastoreItem.Spid, item.Id).Roles.Remove(role, out string error));
    }
    /// <summary>
    /// Never returns an empty array: both a missing permission record and a record with no roles
    /// fall back to the single Users role.
    /// </summary>
    public static Role[] GetSecurityRoles(this DatastoreItem item, iWebsite website)
    {
        if (!GetPermissions(item, website, out var permissions))
            return new[] { website.ArgyleFoxAPI().Roles.Users };

        var all = permissions.Roles.All.ToArray();

        if (all.Length > 0)
            return all;

        return new[] { website.ArgyleFoxAPI().Roles.Users };
    }

    public static void UpdateHistory(this DatastoreItem datastoreItem, ArgyleFoxRequest req, string field)
    {
        // Only resolves the field so that a lookup failure is reported; on success the request
        // still ends with the notice below and no history is changed.
        if (!datastoreItem.Fields().GetOrCreate(field, out var f, out var e))
        {
            req.SetErrorMessage(e);
            return;
        }

        req.SetErrorMessage("Sorry, this feature is current under re-development to improve stability and performance.");
    }

    public static void Restore(this DatastoreItem datastoreItem, ArgyleFoxRequest req, string field, int valueId)
    {
        // Neither field nor valueId is read; every call ends with this error message.
        req.SetErrorMessage("Sorry, this feature is current under re-development to improve stability and performance.");
    }

    public static Task<AsyncResult> Delete(this DatastoreItem datastoreItem, ArgyleFoxRequest req)
    {
        // Delete work belongs to DatastoreItemDeleteRequest, and the caller receives the task from
        // its Delete call.
        var request = new DatastoreItemDeleteRequest(req, datastoreItem);
        return request.Delete();
    }

    // HTTP update of ArgyleFoxAPI. Checks session, permissions, parses post, and updates instance and database record.
    public static Task<AsyncResult> UpdateFrom(this DatastoreItem datastoreItem, ArgyleFoxRequest req)
    {
        // Field name and new value come from the request parameters "field" and "value".
        return datastoreItem.UpdateFrom(req, req.P("field"), req.P("value"));
    }
    internal static async Task<AsyncResult> UpdateFrom(this DatastoreItem datastoreItem, ArgyleFoxRequest req, string field, string value) 
    {
        // Checks run in a fixed order, and the first failure returns its message: permission,
        // empty field name, the id field, an unsaved item (Id below 1), then field resolution.
        if (!req.Session.User.IsPermittedTo(datastoreItem))
            return new AsyncResult("Security permissions do not allow you to update this item.");

        if (field.IsEmpty())
            return new("FieldName is empty");

        // Lower-cased and trimmed first, so " ID " is rejected just like "id".
        if (field.ToLower().Trim() == "id")
            return new AsyncResult("The id field cannot be updated");

        if (datastoreItem.Id < 1)
            return new AsyncResult("DatastoreItem.Id < 1");

        if (!datastoreItem.Fields().GetOrCreate(field, out var datastoreItemField, out var metaErrorMessage))
            return new AsyncResult("could not get DatastoreItemField because " + metaErrorMessage);

        var updateRequest = new DatastoreItemUpdateRequest(req, datastoreItemField, value);

        var result = await updateRequest.Update();

        // A failed update is returned as is, so no data is added to the response and no log entry
        // is written.
        if (!result)
        {
            return result;
        }

        // Passes the serialisable form of the update request back to the client under the "data"
        // key.
        req["data"] = updateRequest.ToSerializable();

        // The log records the item, the field, the raw posted value and the acting user.
        req.WEBSITE.LogsAPI().Logs.Add(new Log.Options()
        {
            Item = datastoreItem,
            PastTenseActionWord = "Updated",
            Field = field,
            Value = value,
            User = req.Session.User
        });

        metaErrorMessage = null;
        return result;
    }

    public static void AddCmsSettingsRefresh(this DatastoreItemUpdateRequest request)
    {
        // Asks the client to reload the "cms-settings" editor, identified by the API's Settings
        // id.
        request.Request.AddEditorToRefresh("cms-settings", request.WEBSITE.ArgyleFoxAPI().Settings.Id);
    }

    public static string ReceiveUpload(this DatastoreItem datastoreItem, ArgyleFoxRequest req, string fField)
    {
        // These request values are set before the upload is received, so code reading the request
        // during ReceiveUploadToFolder can see them; filename starts out empty.
        req["spid"] = datastoreItem.Spid;
        req["id"] = datastoreItem.Id;
        req["field"] = fField;

        // Files for all items of one datastore share a folder named by the slug of the datastore's
        // spid.
        var folder = "/files/public-files/" + datastoreItem.Datastore.Spid.ToSlug();
        req["folder"] = folder;
        req["filename"] = string.Empty;

        var newfile = req.ReceiveUploadToFolder(folder);
        // An empty path means the upload was not accepted, which is reported in the else branch.
        if (!newfile.IsEmpty())
        {
            req["value"] = newfile;
            req["doUpdate"] = true;
            // The image checks run only when a field name is given and resolves; otherwise the
            // file is still written to the item below, because doUpdate stays true.
            if (!fField.IsEmpty() && Field(req.WEBSITE, datastoreItem.Datastore.Spid, datastoreItem.Id, fField, out var datastoreItemField, out var errorMessage))
            {
                // Only "image" fields uploaded with a jpg, jpeg, png, gif or bmp extension are
                // inspected; any other type or extension passes straight through to the update.
                switch (datastoreItemField.Field.Type)
                {
                    case "image":
                        switch (newfile.FileExtension())
                        {
                            case "jpg":
                            case "jpeg":
                            case "png":
                            case "gif":
                            case "bmp":
                                var image = req.WEBSITE.ImagesAPI().Images.Get(newfile);
                                if (image.IsValid)
                                {
                                    // Resizes to the field's configured width, height and
                                    // constraints; the update goes ahead whatever Resize writes to
                                    // errorMessage.
                                    image.Resize(datastoreItemField.Field.Image.Width, 
                                                 datastoreItemField.Field.Image.Height, 
                                                 Selmelio.Module.Images.Image.ToConstraints(datastoreItemField.Field.Image.Constraints), 
                                                 out errorMessage);
                                }
                                else
                                {
                                    // The file is rejected: its detected type is recorded, the
                                    // stored file is deleted, the returned path is emptied and
                                    // doUpdate is cleared so the item keeps its old value.
                                    req["ext"] = image.Type;
                                    req.SetErrorMessage($"<h1>You tried to upload a {image.Type} file...</h1><p>Sorry, it looks like the file that you are trying to upload is not a valid image file.</p><div>The following are valid image file types: <ul><li>.jpg</li><li>.png</li><li>.gif</li></div>");
                                    req.WEBSITE.FILESYSTEM.deleteFile(newfile);
                                    newfile =  string.Empty;
                                    req["doUpdate"] = false;
                                }
                                break;
                        }
                        break;
                }
            }

            if (req["doUpdate"] == true)
                datastoreItem.Update(fField, newfile);
        }
        else
        {
            // Only an empty result from ReceiveUploadToFolder leads here.
            req.SetErrorMessage("<h1>Upload Failed</h1><p>The file type that you uploaded is not a recognized file type that is allowed by the CMS.</p>");
        }
        return newfile;
    }
}

// Datastores
public static partial class APIExtensions
{
    public static void Download(this Datastore datastore, ArgyleFoxRequest req)
    {
        // Sends the indented JSON from ToJson as a download named after the spid, for example
        // "blog.json".
        req.DownloadText(datastore.ToJson(), "application/json", datastore.Spid + ".json");
    }

    // AJAX/Servicer entry point. Parses your input request.
    public static void Import(this Selmelio.Module.Images.Images images, ArgyleFoxRequest req)
    {
        // The target item comes from the request's Spid and Id; the images argument is used only
        // for its website's filesystem.
        if (!DatastoreItems.Get(req.WEBSITE, req.Spid, req.Id, out var item))
        {
            req.SetErrorMessage("Datastore Item not found.");
            return;
        }
        var url = req.Q("url");
        if (!url.StartsWith("http"))
            url = "http://" + url;

        var filename = req.WEBSITE.FILESYSTEM.getURLFilename(url);

        // The target path sits in the public-files folder for the request's spid and keeps the
        // filename taken from the URL.
        var publicFile = req.WEBSITE.FILESYSTEM.filesGetNewFilename("/files/public-files/" + req.Spid + "/" + filename);

        // The progress callback does nothing, so download progress is not reported.
        var downloader = new FileDownloader(url, new System.IO.FileInfo(images.WEBSITE.FILESYSTEM.castLocalFile(publicFile)), (pct) => { });
        if (!downloader.Download(out var error))
        {
            req.SetErrorMessage($"There was a problem downloading the image because {error}. Please try again.");
            return;
        }

        // The item is changed only after a successful download, and the stored path is returned to
        // the client as "value".
        item.Update(req.Q("field"), publicFile);

        req["value"] = publicFile;
    }
}

// DatastoreField Helpers
public static partial class APIExtensions
{
    public static DatastoreFields Fields(this Datastore datastore)
    {
        // Field definitions are owned by the API's Fields service; this only forwards the
        // datastore to it.
        return datastore.WEBSITE.ArgyleFoxAPI().Fields.For(datastore);
    }

    public static bool Field(this iWebsite website, string spid, int id, string field, out DatastoreItemField datastoreItemField, out string errorMessage)
    {
        // The item must exist first; otherwise both out values are set and "item not found" is
        // returned.
        if (!DatastoreItems.Get(website, spid, id, out var item))
        {
            datastoreItemField = null;
            errorMessage = "item not found";
            return false;
        }

        return item.Fields().GetOrCreate(field, out datastoreItemField, out errorMessage);
    }

    /// <summary>
    /// Holds one field collection per item, keyed as spid|id; nothing here ever removes entries.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, DatastoreItemFields> DatastoreItemFields = new();
    public static DatastoreItemFields Fields(this DatastoreItem datastoreItem)
    {
        if (DatastoreItemFields.TryGetValue(DatastoreItemFieldsKey(datastoreItem.Spid, datastoreItem.Id), out var fields))
            return fields;

        // If two callers miss the cache together, each builds its own collection; TryAdd keeps
        // only the first, and the other caller gets an instance that is not cached.
        fields = new DatastoreItemFields(datastoreItem);

        DatastoreItemFields.TryAdd(DatastoreItemFieldsKey(datastoreItem.Spid, datastoreItem.Id), fields);

        return fields;
    }
    private static string DatastoreItemFieldsKey(string spid, int id)
    {
        // For example, spid "blog" and id 7 give the key "blog|7".
        return $"{spid}|{id}";
    }
}

public static partial class APIExtensions
{
    /// <summary>
    /// Caches tab sets by datastore id, with the same get, then build, then TryAdd pattern as the
    /// field cache.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<int, DatastoreTabs> DatastoreTabs = new();
    public static DatastoreTabs Tabs(this Datastore datastore)
    {
        if (DatastoreTabs.TryGetValue(datastore.Id, out var tabs))
            return tabs;

        tabs = new DatastoreTabs(datastore);

        DatastoreTabs.TryAdd(datastore.Id, tabs);

        return tabs;
    }

    public static DatastoreModel ToModel(this Datastore datastore)
    {
        var tabs = datastore.Tabs();

        // Flattens tabs 1 to 12 into name and comma-joined field-list pairs, recursively converts
        // child datastores, and leaves out fields whose names start with "custom_".
        var model = new DatastoreModel()
        {
            Name = datastore.Name,
            Label = datastore.Label,
            DatabaseTable = datastore.Table,
            ParentDatastoreName = datastore.ParentDatastoreName,
            Icon = datastore.Icon,
            Color = datastore.Color,
            IsPagePublishingEnabled = datastore.IsPublishingEnabled,
            TableColumnForPageId = datastore.PageIDField,
            BasePageSlug = datastore.PageSettings().Slug,
            Tab1Name = tabs.Tab1.Name,
            Tab1Fields = tabs.Tab1.Fields.Join(","),
            Tab2Name = tabs.Tab2.Name,
            Tab2Fields = tabs.Tab2.Fields.Join(","),
            Tab3Name = tabs.Tab3.Name,
            Tab3Fields = tabs.Tab3.Fields.Join(","),
            Tab4Name = tabs.Tab4.Name,
            Tab4Fields = tabs.Tab4.Fields.Join(","),
            Tab5Name = tabs.Tab5.Name,
            Tab5Fields = tabs.Tab5.Fields.Join(","),
            Tab6Name = tabs.Tab6.Name,
            Tab6Fields = tabs.Tab6.Fields.Join(","),
            Tab7Name = tabs.Tab7.Name,
            Tab7Fields = tabs.Tab7.Fields.Join(","),
            Tab8Name = tabs.Tab8.Name,
            Tab8Fields = tabs.Tab8.Fields.Join(","),
            Tab9Name = tabs.Tab9.Name,
            Tab9Fields = tabs.Tab9.Fields.Join(","),
            Tab10Name = tabs.Tab10.Name,
            Tab10Fields = tabs.Tab10.Fields.Join(","),
            Tab11Name = tabs.Tab11.Name,
            Tab11Fields = tabs.Tab11.Fields.Join(","),
            Tab12Name = tabs.Tab12.Name,
            Tab12Fields = tabs.Tab12.Fields.Join(","),


            ChildDatastores = datastore.GetChildDatastoreNames(),
            BasePageLayoutJson = datastore.Data.Get("basepagelibrarysections"),
            PageLayoutJson = datastore.Data.Get("librarysections"),
            Children = datastore.GetChildren().Select(c => c.ToModel()).ToList(),
            Fields = datastore.Fields().All.Where(f => f.Name.StartsWith("custom_") == false).Select(f => f.ToModel()).ToList()
        };

        

        return model;
    }

    public static string ToJson(this Datastore datastore)
    {
        // Serialises the model from ToModel with Newtonsoft.Json using indented formatting.
        return Newtonsoft.Json.JsonConvert.SerializeObject(datastore.ToModel(), Newtonsoft.Json.Formatting.Indented);
    }
}


// Values
public static partial class APIExtensions
{
    public static async Task<DatastoreItemEditor> ToEditor(this DatastoreItem datastoreItem, ArgyleFoxRequest req, bool isRefresh = false)
    {
        // The editor is built asynchronously, and isRefresh is passed through unchanged.
        var editor = await DatastoreItemEditor.New(req, datastoreItem, isRefresh);

        return editor;
    }
    internal static DatastoreItemMenu GetMenu(this DatastoreItem datastoreItem, User user)
    {
        // A new menu object is made for every call; nothing is cached.
        return new DatastoreItemMenu(datastoreItem, user);
    }

    public static void AddTo(this Datastore datastore, Editor editor)
    {
        // fields
        editor.Tabs.Properties.AddFields("spids", datastore.Id,
            new TextField("name", "Name (spid)") { IsDisabled = true },
            new TextField("label", "Friendly Label"),
            new TextField("spidtable", "Database Table"),
            new TextField("parentspid", "Parent Datastore Spid"),
            new TextField("childspid", "List of Child Datastores (comma separated)"),

            // icon
            FieldTypes.FontAwesome.ToModel("faicon", "FontAwesome Icon", null),
            new TextField("color", "Color")
        );

        editor.Tabs.GetOrCreate("Manager").AddFields("spids", datastore.Id,
            new ManagementField("manager", "datastore-manager")
        );

        editor.Tabs.GetOrCreate("Page Publishing").AddFields("spids", datastore.Id,
            new ToggleField("autocreatepidonactive", "Page Publishing"),
            new TextField("pidfield", "Page Id Database Column"),
            new TextField("baseslug", "Base Slug"),
            new NumberField("rootpid", "Base Page Id") { IsDisabled = true, Description = "This is set automatically" }
        );

        // Tab 1 uses the keys "tabname1" and "editfields", the latter without a number, unlike the
        // tabs built in the loop.
        editor.Tabs.GetOrCreate("Tab 1").AddFields("spids", datastore.Id,
            new TextField("tabname1", "Name"),
            new TextAreaField("editfields", "List of Fields (comma-separated)")
        );


        // Covers tabs 2 to 7 with keys such as "tabname3" and "editfields3", so this editor shows
        // 7 tabs while ToModel exports 12.
        for (var i = 2; i < 8; i++)
        {
            editor.Tabs.GetOrCreate("Tab " + i).AddFields("spids", datastore.Id,
                new TextField("tabname" + i, "Name"),
                new TextAreaField("editfields" + i, "List of Fields (comma-separated)")
            );
        }

    }


    public static string Encrypt(this DatastoreItem datastoreItem, string text)
    {
        if (text.IsEmpty())
            return string.Empty;

        // The output is "$", then random characters as many as the spid's length, then the Base64
        // of the text; for spid "blog" that is "$" plus 4 random characters plus the Base64.
        return "$" + StringExtensions.RandomString(datastoreItem.Spid.Length) + text.ToBase64();
    }
    public static bool Decrypt(this DatastoreItem datastoreItem, string encryptedText, out string decryptedText, out string errorMessage)
    {
        if (encryptedText.IsEmpty())
        {
            errorMessage = "text is empty";
            decryptedText = null;
            return false;
        }

        try
        {
            // Drops the first Spid.Length + 1 characters and Base64-decodes the rest; for spid
            // "blog" and a 12-character input, the last 7 characters are decoded. This matches
            // Encrypt only when both use the same spid length.
            decryptedText = encryptedText.Right(encryptedText.Length - (datastoreItem.Spid.Length + 1)).FromBase64();
            errorMessage = null;
            return true;
        }
        catch (Exception ex)
        {
            decryptedText = null;
            errorMessage = ex.Message;
            return false;
        }
    }

    internal static Color GetColor(this Datastore datastore)
    {
        // Finds the enum entry whose name matches the stored colour through IsSameAs; casting the
        // key to int? makes a failed match give null rather than 0.
        var colorId = StringExtensions.ToEnumDictionary<Color>().Where(i => i.Value.IsSameAs(datastore.Color)).Select(i => (int?)i.Key).FirstOrDefault();
        if (colorId != null)
            return (Color)colorId;

        // Gray is the fallback when the stored colour matches no Color name.
        return (Color.Gray);
    }

    internal static void OnEditDatastoreProperties(this Datastore datastore, ArgyleFoxRequest req)
    {
        // Runs in two steps: a request with no posted values gets a form filled with the current
        // values, and the resubmitted form is applied below.
        if (req.Post.Count == 0)
        {
            req.Input = new Input()
            {
                Title = "Edit Datastore",
                Body = datastore.Name,
                NumberOfColumns = 1,
                Type = Input.Types.Form,
                Fields = new List<InputField>
                {
                    new Selmelio.Module.Do.Fields.TextField("label", "Title", datastore.Label),

                    // color
                    new Selmelio.Module.Do.Fields.EnumField<Color>("color", "Select Color", datastore.GetColor()),


                    // icon
                    Selmelio.Module.Do.Fields.SelectField.New("icon", "Icon", datastore.Icon
                                                            , Icons.List, i => i, i => i)
                }
            };

            req.RequestInput();
            return;
        }

        // The colour arrives as the enum's integer value from the EnumField.
        var color = (Color)req.Post.Get<int>("color");
        datastore.SetColor(color);
        datastore.Label = req.Post.Get("label");
        datastore.Icon = req.Post.Get("icon");

        req.AddToastResponse("The datastore has been updated successfully.");
        // After saving, the client gets a toast and reloads the editor for the request's spid and
        // id, and a log entry is written.
        req.AddEditorToRefresh(req.Spid, req.Id);

        req.WEBSITE.LogsAPI().Logs.Add(new Log.Options()
        {
            User = req.Session.User,
            PastTenseActionWord = "Updated",
            ItemId = datastore.Id,
            ItemName = datastore.Name,
            ItemSpid = "datastores",
            Text = req.Session.User.Name + " modified the datastore " + datastore.Name + "'s properties",
        });
    }
}

// Table Columns
public static partial class APIExtensions
{
    public static Columns<ArgyleFoxRequest, T> AddGlobalActionColumns<T> (this Columns<ArgyleFoxRequest, T> columns) where T : class
    {
        // Adds one column per global action registered for T, in the order AllForItem returns
        // them.
        foreach (var globalAction in columns.Table.WEBSITE.ArgyleFoxAPI().GlobalActions.AllForItem<T>())
        {
            AddGlobalAction(columns, globalAction);
        }

        return columns;
    }

    public static Column<ArgyleFoxRequest, T> AddGlobalAction<T>(this Columns<ArgyleFoxRequest, T> columns, GlobalAction<T> globalAction) where T : class
    {
        // Each cell's HTML is made from the action's ToHtml for that row's item, using the table's
        // item configuration.
        var column = new Column<ArgyleFoxRequest, T>( columns.Table.ItemConfiguration, globalAction.Label, item =>
        {
            return globalAction.ToHtml(columns.Table.ItemConfiguration, item);
        });
        columns.All.Add(column);
        return column;
    }

    public static Columns<ArgyleFoxRequest, T> AddGlobalActionMenu<T>(this Columns<ArgyleFoxRequest, T> columns) where T : class
    {
        // Adds no column when T has no global actions; otherwise it adds a single "Actions"
        // column. Unlike AddGlobalAction, it returns the collection so calls can be chained.
        if (!columns.Table.WEBSITE.ArgyleFoxAPI().GlobalActions.AllForItem<T>().Any())
            return columns;

        var column = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, "Actions", item =>
        {
            return GlobalAction<T>.ToMenuHtml(columns.Table.ItemConfiguration, item);
        });
        columns.All.Add(column);
        return columns;
    }
}
