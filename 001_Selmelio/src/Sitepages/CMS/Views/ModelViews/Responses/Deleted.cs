/*
 * Response that names a deleted item by its spid and integer id, serialized as "spid" and "id".
 */
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Responses
{
    public class Deleted : Response
    {
        public Deleted(string spid, int id) : base("deleted")
        {
            Spid = spid;
            Id = id;
        }

        [JsonProperty("spid")]
        public string Spid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
