using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitSemiAnually : TimeUnitBase
    {
        public TimeUnitSemiAnually(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// The day is clamped to month length: August 31 gives February 28 or 29.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddMonths(6);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddMonths(-6);
        }
    }
}
