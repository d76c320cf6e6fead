using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitSemiMonthly : TimeUnitBase
    {
        public TimeUnitSemiMonthly(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// A fixed 15 days, not month halves: January 1 gives January 16, then January 31.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddDays(15);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddDays(-15);
        }
    }
}
