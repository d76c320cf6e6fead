/*
 * Models an item backed by a file on local disk whose path and metadata are kept in the item's
 * data. GetFile builds a FileInfo from GetLocalFilePath, and the file name fallback, availability
 * check, download and inline open all depend on it. Subclasses can override the path, the name
 * shown to the client and the editor hook. OfItemFileModel fills the same data keys from a
 * FileInfo that the properties here read back.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.SolriVan;

namespace Selmelio.Sitepages.CMS;

public abstract class OfItemFile : OfItem
{
    public OfItemFile(DatastoreItem datastoreItem) : base(datastoreItem)
    {
    }

    public string FileName => Data.Get("filename").OrDefault(FileNameGetter);

    /// <summary>
    /// Fallback for FileName: when the file exists its name is stored under "filename" so the
    /// stored value is used next time; otherwise an empty string is returned and nothing is stored.
    /// </summary>
    private string FileNameGetter()
    {
        if (GetFile(out var file))
        {
            Data.Update("filename", file.Name);
            return file.Name;
        }

        return string.Empty;
    }
    public DateTime FileDate => Data.Get<DateTime>("filedate");
    public string FileType => Data.Get("filetype");
    public long FileSize => Data.Get<long>("filesize");

    public DateTime CreatedAt => Data.Get<DateTime>("dateadded");
    public string LocalFilePath => Data.Get("localfilepath");

    public bool IsFileAvailable()
    {
        return GetFile(out var file);
    }

    /// <summary>
    /// An empty or null path makes the FileInfo constructor throw rather than return false.
    /// </summary>
    public virtual bool GetFile(out FileInfo file)
    {
        file = new FileInfo(GetLocalFilePath());
        return file.Exists;
    }

    public virtual string GetLocalFilePath()
    {
        return LocalFilePath;
    }

    public virtual string GetFileName(FileInfo file)
    {
        return file.Name;
    }

    public virtual bool DownloadTo(WebsiteRequest req, out string errorMessage)
    {
        if (!GetFile(out var file))
        {
            errorMessage = "File not found";
            return false;
        }

        // The name sent to the client comes from GetFileName, which a subclass can change
        // independently of the file on disk.
        var fileSender = new FileSender(req.Request, file.FullName, GetFileName(file));
        fileSender.Send();

        errorMessage = null;
        return true;
    }

    public virtual bool OpenTo(WebsiteRequest req, out string errorMessage)
    {
        if (!GetFile(out var file))
        {
            errorMessage = "File not found";
            return false;
        }
        var fileName = GetFileName(file);
        // The extension is the text after the last dot, e.g. "report.final.pdf" gives "pdf", and a
        // name with no dot gives the whole name.
        var ext = fileName.Split('.').LastOrDefault() ?? string.Empty;
        // The whole file is read into memory and written with the MIME type for that extension
        // before the response is ended.
        req.BinaryWrite(MimeTypes.ToMimeType(ext), File.ReadAllBytes(file.FullName));
        req.End();

        errorMessage = null;
        return true;
    }

    /// <summary>
    /// Adds read-only metadata fields to the "File Information" tab, then calls OnEditor so
    /// subclasses can add their own fields.
    /// </summary>
    public virtual void AddTo(Editor editor)
    {
        editor.Tabs.GetOrCreate("File Information")
            .AddFields(DatastoreItem.Spid, Id, 
                new TextField("name", "File name") { IsDisabled = true},
                new TextField("filesize", "File Size") { IsDisabled = true},
                new TextField("filedate", "Last Modified") { IsDisabled = true},
                new TextField("filetype", "Type") { IsDisabled = true}
                );
        OnEditor(editor);
    }

    public virtual void OnEditor(Editor editor)
    {
        
    }

    public class OfItemFileModel<T> : OfItemData<T> where T : OfItem
    {
        public OfItemFileModel()
        {
            
        }

        /// <summary>
        /// FileType receives FileInfo.Extension with its leading dot, e.g. ".pdf"; Date is the UTC
        /// last write time while CreatedAt uses local DateTime.Now.
        /// </summary>
        public OfItemFileModel(FileInfo file)
        {
            Name = file.Name;
            FileName = file.Name;
            Date = file.LastWriteTimeUtc;
            FileType = file.Extension;
            FileSize = file.Length;
            CreatedAt = DateTime.Now;
            LocalFilePath = file.FullName;
        }

        /// <summary>
        /// These JSON names match the data keys that OfItemFile's properties read, e.g. "filedate"
        /// for FileDate and "dateadded" for CreatedAt.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("filename")]
        public string FileName { get; set; }

        [Newtonsoft.Json.JsonProperty("filedate")] 
        public DateTime? Date { get; set; }

        [Newtonsoft.Json.JsonProperty("dateadded")] 
        public DateTime? CreatedAt { get; set; }

        [Newtonsoft.Json.JsonProperty("filetype")] 
        public string FileType { get; set; }

        [Newtonsoft.Json.JsonProperty("filesize")] 
        public long? FileSize { get; set; }

        [Newtonsoft.Json.JsonProperty("localfilepath")] 
        public string LocalFilePath { get; set; }

        [Newtonsoft.Json.JsonProperty("extension")] 
        public string Extension { get; set; }

    }
}
