namespace Selmelio.Core
{
    /// <summary>
    /// Filters a Folder applies when it lists files: syncable types only, a minimum date, folders
    /// to skip and the file types to keep (all when empty).
    /// </summary>
    public class FolderOptions
    {
        public bool IsSyncableOnly { get; set; }
        public DateTime MinimumDate { get; set; } = DateTime.MinValue;
        public List<string> InvalidFolders { get; } = new List<string>();
        public List<string> ValidFileTypes { get; } = new List<string>();
    } // FolderOptions
} // Selmelio.Core
