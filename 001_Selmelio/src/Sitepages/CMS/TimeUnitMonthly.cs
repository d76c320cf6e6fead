using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitMonthly : TimeUnitBase
    {
        public TimeUnitMonthly(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// AddMonths clamps the day: January 31 gives February 28, or 29 in leap years.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddMonths(1);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddMonths(-1);
        }
    }
}
