/*
 * A select field for grid column widths on a twelve-column scale. It has the same combo setup as
 * the offset field, plus a static helper that builds a field definition of this type.
 */
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes;
[FieldType(TYPE, "Column Size")]
public class ColumnSize : DatastoreItemField
{
    public const string TYPE = "column-size";
    public ColumnSize(DatastoreItem item, DatastoreField field) : base(item, field)
    {
        DomType = "select2";
        DoType = InputFieldTypes.PickFromExisting;
    }
    public override void AddOptions()
    {
        // Keys are column counts and labels show the rounded share of twelve. For example, 5 gives
        // 5/12 ≈ 41.7%, shown as "42% - 5/12".
        Options.Add("1", "8% - 1/12");
        Options.Add("2", "17% - 2/12");
        Options.Add("3", "25% - 3/12");
        Options.Add("4", "33% - 4/12");
        Options.Add("5", "42% - 5/12");
        Options.Add("6", "50% - 6/12");
        Options.Add("7", "58% - 7/12");
        Options.Add("8", "67% - 8/12");
        Options.Add("9", "75% - 9/12");
        Options.Add("10", "83% - 10/12");
        Options.Add("11", "92% - 11/12");
        Options.Add("12", "100% - 12/12");
        // We don't want the base field to be shown.
        if (!Name.Contains("_"))
        {
            Combo.IsEnabled = true;
            Combo.BaseIsVisible = false;
            try 
            {
                Combo.AddMediaQuery();
            } catch (Exception ex) {
                Logger.Important("Error loading combo field. ex=" + ex);
            }
        }
    }

    /// <summary>
    /// Builds a definition whose Type is "column-size", so it resolves to this class. The
    /// description stays null unless one is passed.
    /// </summary>
    public static DatastoreField.Model ToModel(string name, string label = "Column Size", string? description = null)
    {
        return new DatastoreField.Model()
        {
            Name = name,
            Label = label,
            Type = TYPE,
            Description = description
        };
    }
}
