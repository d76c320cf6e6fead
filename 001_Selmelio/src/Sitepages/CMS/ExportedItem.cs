namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// An item written out with its children, to be imported elsewhere: its datastore, its values
    /// without an id, and its children by the name of the category they belong to.
    /// </summary>
    public class ExportedItem
    {
        public string Spid { get; set; }
        public Dictionary<string, string> Data { get; set; }
        public Dictionary<string, List<ExportedItem>> Children { get; set; }
    }
}
