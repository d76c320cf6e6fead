/*
 * Imports a datastore definition, given either as JSON or as a ready model, into a website's
 * datastores. GetModel resolves the model. Import then creates or updates the datastore and lets
 * the fields API react to the change. After that it imports each child model with a new importer,
 * so nested children are handled recursively. Child failures are collected into one message
 * instead of stopping the run.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using System;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    public class DatastoreImporter2
    {
        /// <summary>
        /// Set by the model constructor, or filled by GetModel after the first JSON parse so later
        /// calls skip parsing.
        /// </summary>
        DatastoreModel Data;
        public static void FromResources(iWebsite website)
        {
            website.SERVICE.ConsoleMessage("Importing Datastores...");
            website.RESOURCES.Controllers.InstallDatastores();
            website.SERVICE.ConsoleMessage("Importing Datastores Complete.");
        }
        public DatastoreImporter2(iWebsite website, string json)
        {
            this.WEBSITE = website;
            this.Json = json;
        }
        public DatastoreImporter2(iWebsite website, DatastoreModel data)
        {
            this.WEBSITE = website;
            this.Data = data;
        }
        /// <summary>
        /// A ready model takes precedence over JSON. Parsed JSON is stored in Data before the name
        /// check, so a result without a name is kept but still reported as a failure.
        /// </summary>
        bool GetModel(out DatastoreModel data, out string errorMessage)
        {
            if(Data != null)
            {
                data = this.Data;
                errorMessage = null;
                return true;
            }
            if(Json.IsEmpty())
            {
                data = null;
                errorMessage = "Json is empty.";
                return false;
            }
            try
            {
                data = this.Data = JsonConvert.DeserializeObject<DatastoreModel>(Json);
                if(data.Name.IsEmpty())
                {
                    errorMessage = "Json serialized, but there is no name property";
                    return false;
                }
                errorMessage = null;
                return true;
            }
            catch(Exception ex)
            {
                data = null;
                errorMessage = "Error deserializing Json because " + ex.Message;
                return false;
            }
        }
        public bool Import(out string errorMessage)
        {
            if(this.GetModel(out var data, out errorMessage) == false)
            {
                return false;
            }
            // The parent is written before its children, so it stays saved even when a child
            // import fails later.
            Datastore existing = WEBSITE.Datastores.CreateOrUpdate(data);
            WEBSITE.ArgyleFoxAPI().Fields.OnCreateOrUpdate(existing, data);
            errorMessage = string.Empty;
            var returnResult = true;
            if (data.Children != null)
            {
                // Each failing child adds one newline-ended line to the message, so two failures
                // give two lines. The loop still tries every remaining child, and the overall
                // result becomes false.
                foreach(var item in data.Children.ToArray())
                {
                    var importer = new DatastoreImporter2(this.WEBSITE, item);
                    if(importer.Import(out var childErrorMsg) == false)
                    {
                        errorMessage += "Error importing " + item.Name + " becuase " + childErrorMsg + Environment.NewLine;
                        returnResult = false;
                    }
                }
            }
            return returnResult;
        }
        public iWebsite WEBSITE { get; }
        public string Json { get; }
    }
}
