/*
 * Finds slider groups by machine name and creates them when none is found. Get checks the
 * ByMachineName index first and, on a miss, falls back to TryUpgrade, which adopts an older group
 * that has no machine name. GetOrCreate then creates the group if both lookups fail and gives the
 * Users role permission on it.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Microsoft.VisualBasic;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan;
#region ISLIDER-GROUPS
public class SliderGroups
{
    public Slider Slider { get; }

    public ArgyleFox API => Slider.API;

    public SliderGroups(Slider slider)
    {
        Slider = slider;
        // Lazy, so the "Main Editor" group is looked up or created on first access to Main rather
        // than when this object is built.
        _Main = ApplicationExtensions.GetLazy(() => GetOrCreate("Main Editor"));
    }
#endregion

    #region GROUPS
    Lazy<SliderGroup> _Main { get; }
    public SliderGroup Main => _Main.Value;

    public SliderGroup[] All() => API.Sliders.Groups.All.Values.OrderBy(g => g.Name).ToArray();

    public SliderGroup[] Ordered() => All().OrderBy(b => b.ListOrder).ThenBy(b=>b.Name).ToArray();

    public SliderGroup Get(string machineName) => API.Sliders.Groups.ByMachineName.TryGetValue(machineName, out SliderGroup value) ? value : TryUpgrade(machineName);

    private SliderGroup TryUpgrade(string machineName)
    {
        // Only groups that have no machine name yet can match, and the first one whose Name
        // matches gets that machine name written to its datastore item; with no match this returns
        // null, which GetOrCreate treats as not found.
        var found = All().FirstOrDefault(s => s.MachineName.IsEmpty() && s.Name.IsSameAs(machineName));
        if(found != null)
        {
            found.DatastoreItem.Update("machinename", machineName);
            ConsoleLogger.Important(Slider.WEBSITE, GetType(), "Upgraded " + machineName);
        }
        return found;
    }


    public SliderGroup GetOrCreate(string name)
    {
        var sliderFound = Get(name);
        if (sliderFound != null) return sliderFound;

        // The given name is used as both machine name and display name.
        sliderFound = API.Sliders.Groups.Create(new SliderGroup.Model
        {
            MachineName = name,
            Name = name
        });

        API.Permissions.Add(sliderFound.DatastoreItem, API.Roles.Users);

        return sliderFound;
    }
    #endregion
}
