/*
 * Abstract calendar view base storing a read-only name fixed at construction.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
  public abstract class View : iSerializable
  {
    public string Name { get; }
    public View(string name)
    {
      this.Name = name;
    }
  }
}
