using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitBiWeekly : TimeUnitBase
    {
        public TimeUnitBiWeekly(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// A fixed 14 days, so the weekday never changes, unlike a half-month step.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddDays(14);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddDays(-14);
        }
    }
}
