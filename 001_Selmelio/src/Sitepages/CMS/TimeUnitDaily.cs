using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitDaily : TimeUnitBase
    {
        public TimeUnitDaily(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// Counts every calendar day, weekends included; TimeUnitDailyExcludingWeekends handles
        /// weekdays only.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddDays(1);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddDays(-1);
        }
    }
}
