/*
 * Builds a JSON-ready listing of one public folder, with its subfolders and its files, filtered by
 * allowed extension and an optional age limit. The constructor creates the folder when it is
 * missing and its path is under "/files/", then fixes the cutoff date. ToSerializable returns the
 * full listing, and Search filters the same listing by a case-insensitive term.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

using Selmelio.Core;
using Selmelio.Module.Images;

namespace Selmelio.Sitepages.CMS {
    public class WebsiteFileBrowser {

        public WebsiteFileBrowser(iWebsite website, string publicPath, int days) {

            WEBSITE = website;
            Folder =  new Folder (WEBSITE.CONTEXT, publicPath);
            // Checks only the path prefix; in this class it is used only to decide whether a
            // missing folder may be created.
            IsValid = Folder.PublicPath.StartsWith ("/files/");

            //New directory
            if (!Folder.Exists && IsValid) {
                WEBSITE.FILESYSTEM.createFolder (Folder.PublicPath);
                // A new Folder object is built after creation so that its state reflects the new
                // directory.
                Folder = new Folder (WEBSITE.CONTEXT, publicPath);
            }

            // Zero means no age filter; otherwise the cutoff is midnight today minus the given
            // days, so 7 keeps files written after the start of the day a week ago.
            if (days == 0) {
                Date = DateTimeExtensions.Never;
            } else {
                Date = DateTime.Now.Date.AddDays(-days);
            }

            // Set after the possible rebuild, so it applies to the Folder actually used.
            Folder.SyncableOnly = true;

        }

        private DateTime    Date      { get; }
        private iWebsite    WEBSITE   { get; }
        private Folder      Folder    { get; }
        private bool        IsValid   { get; }

        /// <summary>
        /// Keeps files with an allowed extension, then, if a cutoff is set, only files written
        /// after it, then sorts by name and builds each URL as the folder path plus "/" plus the
        /// file name.
        /// </summary>
        private File[] GetFiles() {

            var files =     Folder.Files.Values.Where (f => FileInfoExtensions.AllowedFileExtensions.Contains (f.Ext ())).ToArray();

            if (Date != DateTimeExtensions.Never) {
                files = files.Where (f => f.LastWriteTime.IsAfter(Date)).ToArray();
            }

            files = files.OrderBy (f => f.Name).ToArray();

            var results =   new List<File>();

            foreach (var @file in files) {
                var url = Folder.PublicPath + "/" + @file.Name;
                results.Add (ToFile(url, @file));
            }

            return results.ToArray();

        }

        /// <summary>
        /// Days is the age rounded with Math.Round's default to-even rule, so 60 hours (2.5 days)
        /// gives 2 and 84 hours (3.5 days) gives 4.
        /// </summary>
        private File ToFile(string url, System.IO.FileInfo @file) {
            return new File() {
                Url =          url,
                Size =         DoubleExtensions.ToFriendlySize (@file.Length),
                Days =         Math.Round((DateTime.Now - @file.LastWriteTime).TotalDays).ToInteger(),
                Name =         @file.Name,
                Ext =          @file.Ext(),
                IsImage =      @file.IsImage()
            };
        }

        private SubFolder[] GetSubFolders() {

            var results = new List<SubFolder>();

            var parent = Folder.Parent;
            // A parent entry is offered unless this is the public-files root or the parent is the
            // site root; its label is already HTML-escaped.
            if (Folder.PublicPath != "/files/public-files" && parent.PublicPath != "/") {
                results.Add (new SubFolder() {
                    Label = "&lt;parent&gt;",
                    Path = parent.PublicPath
                });
            }

            foreach (var folder in Folder.Folders) {
                results.Add (new SubFolder() {
                    Label = folder.Name,
                    Path = folder.PublicPath
                });
            }

            return results.ToArray();

        }

        public Serializable ToSerializable() {
            return new Serializable() {
                Folder =       Folder.PublicPath,
                SubFolders =   GetSubFolders(),
                Files =        GetFiles()
            };
        }

        /// <summary>
        /// A null or empty term returns the full listing. Otherwise subfolder labels and file names
        /// are matched as case-insensitive substrings, and the parent entry is matched against its
        /// escaped label text.
        /// </summary>
        public Serializable Search(string term) {

            if (term.IsEmpty()) {
                return ToSerializable();
            }

            return new Serializable() {
                Folder =       Folder.PublicPath,
                SubFolders =   GetSubFolders().Where (f => f.Label.Contains (term, StringComparison.OrdinalIgnoreCase)).ToArray(),
                Files =        GetFiles().Where (f => f.Name.Contains (term, StringComparison.OrdinalIgnoreCase)).ToArray()
            };
        }

        /// <summary>
        /// Serialized with the JSON names "name" and "path", so the label reaches clients as
        /// "name".
        /// </summary>
        public class SubFolder : iSerializable {

            [JsonProperty("name")]
            public string Label { get; set; }

            [JsonProperty("path")]
            public string Path { get; set; }

        }

        public class File : iSerializable {

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("size")]
            public string Size { get; set; }

            [JsonProperty("days")]
            public int Days { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("ext")]
            public string Ext { get; set; }

            [JsonProperty("isImage")]
            public bool IsImage { get; set; }

        }

        /// <summary>
        /// Top-level JSON shape: the folder path plus the subfolder and file arrays.
        /// </summary>
        public class Serializable : iSerializable {

            [JsonProperty("folder")]
            public string Folder { get; set; }

            [JsonProperty("subfolders")]
            public SubFolder[] SubFolders { get; set; }

            [JsonProperty("files")]
            public File[] Files { get; set; }

        }

    }
}
