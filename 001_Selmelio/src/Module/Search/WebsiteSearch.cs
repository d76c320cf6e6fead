using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// A search made on the website: the term typed (the item's name) and how many results it
    /// found.
    /// </summary>
    public class WebsiteSearch : OfItem
    {
        public WebsiteSearch(DatastoreItem datastoreItem) : base(datastoreItem)
        {
        }

        public string Term => Name;

        public int NumberOfResults => Data.Get<int>("numberofresults");

        public class Model : OfItemData<WebsiteSearch>
        {
            public Model(string term, int numberOfResults)
            {
                Term = term;
                NumberOfResults = numberOfResults;
            }

            [JsonProperty("name")] public string Term { get; set; }
            [JsonProperty("numberofresults")] public int NumberOfResults { get; set; }
        }
    }
}
