/*
 * Registers single-file and multi-file upload field types; both only pick the file uploader input
 * and leave storage and serialization to the base field.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("file", "File Uploader")]
    public class File : DatastoreItemField
    {
        public File(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.FileUploader;
        }
    }

    [FieldType("files", "File Uploader (multi)")]
    public class Files : DatastoreItemField
    {
        /// <summary>
        /// Same input as File; only the registered type key and label differ.
        /// </summary>
        public Files(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.FileUploader;
        }
    }
}
