/*
 * Wraps one stored chart profile: border settings and a default flag are read from the item's
 * data. SetAsDefault clears the flag on other flagged profiles before setting its own.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs
{
  public class Profile : OfItem
  {

    public const string Spid = "ChartJs-profiles";
    public Profile(DatastoreItem datastoreItem) : base(datastoreItem)
    { }

    public string? BorderColor => Data.Get("bordercolor");
    public int BorderWidth => Data.Get<int>("borderwidth");
    internal bool IsDefault
    {
      get => Data.Get<bool>("isdefault");
      private set => DatastoreItem.Update("isdefault", value);
    }

    internal void SetAsDefault()
    {
      // This profile is included if it is already flagged; it is set again right after the loop.
      foreach (var others in WEBSITE.ChartJsAPI().Profiles.All.Values.Where(v => v.IsDefault).ToArray())
        others.IsDefault = false;

      IsDefault = true;
    }

    public void AddTo(Editor editor)
    {
      var tab = editor.Tabs.GetOrCreate("Details");
      tab.AddFields(Spid, Id
      );

    }

    public class Model : OfItemData<Profile>
    {
      [JsonProperty("name")]
      public string? Name { get; set; }
    }

  }
}
