/*
 * A select field that offers grid column offsets from 0 to 11. For fields whose name has no
 * underscore, it also turns on the combo editor, hides the base field and calls
 * Combo.AddMediaQuery.
 */
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType("column-offset", "Column Offset")]
public class ColumnOffset : DatastoreItemField
{
    public ColumnOffset(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        DomType = "select2";
        DoType = InputFieldTypes.PickFromExisting;
    }
    public override void AddOptions()
    {
        Options.Add("0", "0");
        Options.Add("1", "1");
        Options.Add("2", "2");
        Options.Add("3", "3");
        Options.Add("4", "4");
        Options.Add("5", "5");
        Options.Add("6", "6");
        Options.Add("7", "7");
        Options.Add("8", "8");
        Options.Add("9", "9");
        Options.Add("10", "10");
        Options.Add("11", "11");
        // We don't want the base field to be shown.
        if (!Name.Contains("_"))
        {
            Combo.IsEnabled = true;
            Combo.BaseIsVisible = false;
            try
            {
                Combo.AddMediaQuery();
            }
            catch (Exception ex)
            {
                Logger.Important("Error loading combo field. ex=" + ex);
            }
        }
    }
}
