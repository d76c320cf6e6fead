/*
 * Calendar view that passes the type name "agendaDay" to its View base.
 */
using System;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
    public class AgendaDay : View
    {
        public const string Type = "agendaDay";

        public AgendaDay() : base("agendaDay")
        {
        }
    }
}
