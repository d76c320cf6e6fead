using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitWeekly : TimeUnitBase
    {
        public TimeUnitWeekly(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// Adds exactly seven days, so the weekday and time of day stay unchanged.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddDays(7);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddDays(-7);
        }
    }
}
