/*
 * Collection of chart profiles stored under the profiles key; CreateInstance wraps each datastore
 * item as a Profile.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.ChartJs
{

  public class Profiles : OfItems<Profile, Profile.Model>
  {

    public Profiles(API api) : base(api.WEBSITE, Profile.Spid) { }
    /// <summary>
    /// Returns the flagged profile. Failing that, it promotes the first profile, and with no
    /// profiles at all it creates an empty one and flags it, so a profile is always returned.
    /// </summary>
    internal Profile GetDefault()
    {
      var found = All.Values.FirstOrDefault(i => i.IsDefault);
      if (found is not null)
        return found;

      found = All.Values.FirstOrDefault();
      if (found is not null)
      {
        found.SetAsDefault();
        return found;
      }

      var newItem = Create(new Profile.Model());
      newItem.SetAsDefault();

      return newItem;
    }
    public override Profile CreateInstance(DatastoreItem datastoreItem) => new Profile(datastoreItem);

  }

}
