/*
 * Picks between a date update and a duration update; Date is the zero default.
 */
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
    public enum UpdateTypes
    {
        Date,
        Duration
    }
}
