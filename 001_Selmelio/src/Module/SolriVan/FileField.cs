/*
 * Datastore field model of file type, built from a column name and a label.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public class FileField : DatastoreField.Model
{
    public FileField(string columnName, string label)
    {
        Name = columnName;
        Label = label;
        FieldType = DatastoreField.Types.file;
    }
}
