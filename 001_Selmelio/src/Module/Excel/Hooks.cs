/*
 * Gives a website an EXCEL API built from that site's context.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;


namespace Selmelio.Module.Excel
{
  public class Hooks
  {
    public iWebsite WEBSITE;
    public EXCEL API;

    public Hooks(iWebsite fWebsite)
    {
      WEBSITE = fWebsite;
      API = new EXCEL(WEBSITE.CONTEXT);
    }
  }
}
