/*
 * Manages external Javascript files kept as datastore items. An admin form takes a URL and an
 * optional description, ReceiveInput turns the request into a Model, and the JavascriptFiles
 * collection stores it. JavascriptFile exposes the stored URL and date and adds its fields to an
 * editor's properties tab. Creating one tells the pages API to invalidate its Javascripts.
 */
using System;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Logs;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3
{
    public class JavascriptFile : OfItem
    {
        public const string Spid = "pages3-javascript-files";


        public JavascriptFile(DatastoreItem item) : base(item)
        {

        }

        public string FileUrl => Data.Get("fileurl");
        public DateTime Date => Data.Get<DateTime>("dateadded");

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
              new ToggleField("active", "Status")
              , new DatastoreField.Model() { Name = "fileurl", FieldType = DatastoreField.Types.file, Label="Javascript File" }
              , new TextField("name", "Description")
              , new DateField("dateadded", "Date Uploaded")

            );

        }

        public class Model : OfItemData<JavascriptFile>
        {
            internal Model() { }

            /// <summary>
            /// Takes the name from the file, the date from the current time and the URL from the
            /// upload's public path. The form below uses the URL constructor instead.
            /// </summary>
            public Model(DoUpload upload)
            {
                Name = upload.File.Name;
                Date = DateTime.Now;
                FileUrl = upload.PublicPath;

            }

            /// <summary>
            /// The URL doubles as the name until a description replaces it.
            /// </summary>
            public Model(string url)
            {
                Name = url;
                Date = DateTime.Now;
                FileUrl = url;
            }

            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("fileurl")]
            public string FileUrl { get; set; }
            [JsonProperty("dateadded")]
            public DateTime? Date { get; set; }

            public static Input GetCreateInput()
            {
                var input = new Input() { Title = "Add an External Javascript File", Type = Input.Types.post, NumberOfColumns = 1 };
                // Plain text field named url; ReceiveInput reads the same key.
                input.AddField("Javascript File (for example: https://somesite.com/somefile.js)", InputFieldTypes.text, "url");
                input.AddField("Description (optional)", InputFieldTypes.text, "name").NotRequired();


                return input;
            }
            /// <summary>
            /// Builds the model from the url value as given, then returns true with a null
            /// errorMessage.
            /// </summary>
            public static bool ReceiveInput(SolriVanRequest req, out Model data, out string errorMessage)
            {
                data = new Model(req.P("url"));


                // A non-empty description replaces the URL as the name.
                var desc = req.P("name");
                if (!desc.IsEmpty())
                {
                    data.Name = desc;
                }

                errorMessage = null;
                return true;
            }
        }

 
    }

    public class JavascriptFiles : OfItems<JavascriptFile, JavascriptFile.Model>
    {
        public JavascriptFiles(API api) : base(api.WEBSITE, "pages3-javascript-files")
        {

        }

        public override JavascriptFile CreateInstance(DatastoreItem datastoreItem)
        => new JavascriptFile(datastoreItem);

        /// <summary>
        /// Invalidation runs after the base create has stored the item.
        /// </summary>
        public override JavascriptFile Create(JavascriptFile.Model model)
        {
            var item = base.Create(model);
            APIExtensions.PagesAPI(WEBSITE).Pages.InvalidateJavascripts();
            return item;
        }
    }
}
