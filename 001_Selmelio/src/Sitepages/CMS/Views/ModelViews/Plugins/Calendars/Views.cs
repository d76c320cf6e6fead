/*
 * Names of calendar views. Members keep their lowercase-first spelling, so ToString returns
 * exactly that text; month is the zero default.
 */
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
    public enum Views
    {
        month,
        agendaDay,
        agendaWeek,
        listDay,
        listWeek,
        listMonth,
        listYear,
        basicDay,
        basicWeek,
        timelineDay,
        timelineWeek,
        timelineMonth,
        timelineYear
    }
}
