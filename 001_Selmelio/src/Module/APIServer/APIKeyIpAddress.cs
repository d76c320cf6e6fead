/*
 * Represents one IP address entry attached to an API key. Each entry is a datastore item in the
 * collection named by Spid, and the id of the key that owns it is read from the item's data. The
 * nested Model builds new entries. GetCreateInput describes a form with a single text field keyed
 * "name". ReceiveCreateInput reads that same field back from the request and creates the item
 * through the key's IpAddresses collection.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Selmelio.Module.APIServer
{
    public class APIKeyIpAddress : OfItem
    {
        public APIKeyIpAddress(DatastoreItem datastoreItem) : base(datastoreItem)
        {
        }

        public const string Spid = "solrivan-apikeys-ipaddresses";

        public const string APIKeyIdKey = "apikeyid";

        /// <summary>
        /// The key "apikeyid" is the same string that Model uses as the JsonProperty name for
        /// APIKeyId.
        /// </summary>
        public int APIKeyId => Data.Get<int>(APIKeyIdKey);

        public class Model : OfItemData<APIKeyIpAddress>
        {
            public Model(APIKey apikey)
            {
                this.APIKeyId = apikey.Id;
            }

            [JsonProperty("apikeyid")]
            public int APIKeyId { get; }

            [JsonProperty("name")]
            public string? Name { get; set; }

            internal static bool ReceiveCreateInput(SolriVanRequest req, APIKey apiKey, out APIKeyIpAddress? newItem, out string errorMessage)
            {
                var data = new Model(apiKey)
                {
                    Name = req.Request.P("name")
                };


                // The posted name goes to Create without any checks. Success is reported whenever
                // Create returns, and errorMessage is set to null through the null-forgiving
                // operator, so callers should read it only after a false result.
                newItem = apiKey.IpAddresses.Create(data);
                errorMessage = null!;

                return true;

            }

            internal static Input GetCreateInput()
            {
                var input = new Input { Title = "Add an IP Address", Type = Input.Types.Create };

                // The field key "name" must match the P("name") read in ReceiveCreateInput, or the
                // created entry gets no name.
                input.AddField("IP Address", InputFieldTypes.Text, "name");

                return input;
            }
        }
    }
}
