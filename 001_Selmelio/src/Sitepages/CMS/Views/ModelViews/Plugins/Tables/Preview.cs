using Newtonsoft.Json;
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    /// <summary>
    /// Payload for a row preview popup, serialized back to the client with its subtitles and
    /// allowed action types.
    /// </summary>
    public class Preview : iSerializable
    {
        public List<string> SubTitles { get; set; } = new List<string>();

        /// <summary>
        /// allows for Actions of approved types to be returned for user request to any consumer
        /// </summary>
        public List<Type> Actions { get; set; } = new List<Type>();


        public Preview() { }

        public Preview(string title, string body)
        {
            Title = title;
            Body = body;
        }

        public string Title { get; set; }

        public string Body { get; set; }
    }

    public class SearchResult : iSerializable
    {
        /// <summary>
        /// Lower-case JSON names are what the client reads; Data holds rendered row HTML, not
        /// items.
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
