using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitAnually : TimeUnitBase
    {
        public TimeUnitAnually(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// AddYears turns February 29 into February 28, and later steps keep the 28th.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            return date.AddYears(1);
        }

        public override DateTime PreviousDate(DateTime date)
        {
            return date.AddYears(-1);
        }
    }
}
