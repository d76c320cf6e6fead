using Selmelio.Database;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// Anything the back office lists and acts on: it has an id and a name and belongs to a
    /// datastore.
    /// </summary>
    public interface iItem
    {
        int Id { get; }
        string Name { get; }
        string GetSpid();
    }

    /// <summary>
    /// A datastore item over one row, that can be written into a template.
    /// </summary>
    public interface iOfItem : iItem
    {
        Record Data { get; }
        string ToHtml(string template);
        string[] WordsToSearch();
        ExportedItem Export();
        void Import(ExportedItem data);
    }
}
