using System.Collections.Generic;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Attaches a file to a file or image field of an item: a file chosen in the file browser, or
    /// one uploaded for it.
    /// </summary>
    public class WebsiteFileAttacher
    {
        public WebsiteFileAttacher(iWebsite website)
        {
            WEBSITE = website;
        }

        private iWebsite WEBSITE { get; }

        /// <summary>
        /// Sets the field named by req["field"] of the request's item to the file req["filename"].
        /// </summary>
        public void spAttachFile(ArgyleFoxRequest req)
        {
            if (!DatastoreItems.Get(WEBSITE, req.Spid, req.Id, out var item))
            {
                req.SetErrorMessage("That item does not exist.");
                return;
            }

            if (!req.Session.User.IsPermittedTo(item))
            {
                req.SetErrorMessage("Security permissions do not allow you to update this item.");
                return;
            }

            string field = Converters.ToString(req["field"]);
            string filename = Converters.ToString(req["filename"]);

            if (field.IsEmpty())
            {
                req.SetErrorMessage("No field was given.");
                return;
            }

            if (filename.IsEmpty() || !WEBSITE.FILESYSTEM.fileExists(filename))
            {
                req.SetErrorMessage("That file was not found.");
                return;
            }

            item.Update(field, filename);

            req["value"] = filename;
        }

        /// <summary>
        /// What the attach overlay of a field shows: the field, its file, and the folder its
        /// uploads go to.
        /// </summary>
        public AttachField spGetAttachField(string spid, int id, string field, string type)
        {
            var value = string.Empty;

            if (DatastoreItems.Get(WEBSITE, spid, id, out var item))
                value = item.Data.Get(field);

            return new AttachField()
            {
                Spid = spid,
                Id = id,
                Field = field,
                Type = type,
                Value = value,
                Folder = "/files/public-files/" + spid.ToSlug()
            };
        }

        /// <summary>
        /// Stores the file posted with the request and attaches it to the field.
        /// </summary>
        public void spAttachReceiveUpload(ArgyleFoxRequest req, string spid, int id, string field, string type)
        {
            if (!DatastoreItems.Get(WEBSITE, spid, id, out var item))
            {
                req.SetErrorMessage("That item does not exist.");
                return;
            }

            if (!req.Session.User.IsPermittedTo(item))
            {
                req.SetErrorMessage("Security permissions do not allow you to update this item.");
                return;
            }

            req["type"] = type;

            item.ReceiveUpload(req, field);
        }

        public class AttachField : iSerializable
        {
            [JsonProperty("spid")] public string Spid { get; set; }
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("field")] public string Field { get; set; }
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("value")] public string Value { get; set; }
            [JsonProperty("folder")] public string Folder { get; set; }
        }
    }
}
