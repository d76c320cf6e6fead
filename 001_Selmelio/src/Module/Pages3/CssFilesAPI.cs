/*
 * Manages uploaded CSS files kept as datastore items. An admin form uploads a file, ReceiveInput
 * turns the request into a Model, and the CSSFiles collection stores it. CSSFile exposes the
 * stored URL and upload date and adds its fields to an editor's properties tab. Creating one also
 * invalidates the pages API's Headers.
 */
using System;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Logs;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using static Selmelio.Module.Pages3.CSSFile;

namespace Selmelio.Module.Pages3
{
    public class CSSFile : OfItem
    {
        public const string Spid = "pages3-css-files";


        public CSSFile(DatastoreItem item) : base(item)
        {

        }

        public string FileUrl => Data.Get("fileurl");
        public DateTime Date => Data.Get<DateTime>("dateadded");

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
              new ToggleField("active", "Status")
              , new DatastoreField.Model() { Name = "fileurl", FieldType = DatastoreField.Types.file, Label="CSS File" }
              , new TextField("name", "Description")
              , new DateField("dateadded", "Date Uploaded")

            );

        }

        public class Model : OfItemData<CSSFile>
        {
            internal Model() { }

            /// <summary>
            /// Defaults the name to the uploaded file's name and the date to the current local
            /// time; ReceiveInput may replace the name afterwards.
            /// </summary>
            public Model(DoUpload upload)
            {
                Name = upload.File.Name;
                Date = DateTime.Now;
                FileUrl = upload.PublicPath;

            }

            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("fileurl")]
            public string FileUrl { get; set; }
            [JsonProperty("dateadded")]
            public DateTime? Date { get; set; }

            public static Input GetCreateInput()
            {
                var input = new Input() { Title = "Upload a CSS File", Type = Input.Types.post, NumberOfColumns = 1 };
                // The field key cssfile must match the key ReceiveInput reads the upload from.
                input.AddUploadField("CSS File", "cssfile");

                input.AddField("Description (optional)", InputFieldTypes.text, "name").NotRequired();


                return input;
            }
            public static bool ReceiveInput(SolriVanRequest req, out Model data, out string errorMessage)
            {
                // Saves the upload under the public pages3-css-files folder; on failure data is
                // null and errorMessage comes from TryGetUpload.
                if (!req.TryGetUpload(Input.Types.post, "cssfile", "/files/public-files/pages3-css-files", out var upload, out errorMessage))
                {
                    data = null;
                    return false;
                }

                data = new Model(upload);


                // A non-empty description overrides the file name set by the Model constructor; an
                // empty one keeps that name.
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

    public class CSSFiles : OfItems<CSSFile, CSSFile.Model>
    {
        public CSSFiles(API api) : base(api.WEBSITE, "pages3-css-files")
        {

        }

        public override CSSFile CreateInstance(DatastoreItem datastoreItem)
        => new CSSFile(datastoreItem);

        /// <summary>
        /// Invalidates only after the base create has stored the item, so anything rebuilt from the
        /// collection afterwards includes it.
        /// </summary>
        public override CSSFile Create(CSSFile.Model model)
        {
            var item = base.Create(model);
            APIExtensions.PagesAPI(WEBSITE).Pages.Headers.Invalidate();
            return item;
        }
    }
}
