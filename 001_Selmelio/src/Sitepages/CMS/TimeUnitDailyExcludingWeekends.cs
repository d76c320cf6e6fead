using System;

namespace Selmelio.Sitepages.CMS
{
    public class TimeUnitDailyExcludingWeekends : TimeUnitBase
    {
        public TimeUnitDailyExcludingWeekends(TimeUnitTypes value, string name)
            : base(value, name)
        { }

        /// <summary>
        /// Skips Saturday and Sunday: Friday or Saturday gives Monday, any other day gives the next
        /// day.
        /// </summary>
        public override DateTime NextDate(DateTime date)
        {
            DateTime nextDate = date.AddDays(1);
            if (nextDate.DayOfWeek != DayOfWeek.Saturday && nextDate.DayOfWeek != DayOfWeek.Sunday)
            {
                return nextDate;
            }

            nextDate = nextDate.AddDays(1);
            if (IsValid(nextDate))
            {
                return nextDate;
            }

            nextDate = nextDate.AddDays(1);
            if (IsValid(nextDate))
            {
                return nextDate;
            }

            return nextDate.AddDays(1);
        }

        /// <summary>
        /// Mirror of NextDate: Monday or Sunday gives Friday, any other day gives the previous day.
        /// </summary>
        public override DateTime PreviousDate(DateTime date)
        {
            DateTime previousDate = date.AddDays(-1);
            if (previousDate.DayOfWeek != DayOfWeek.Saturday && previousDate.DayOfWeek != DayOfWeek.Sunday)
            {
                return previousDate;
            }

            previousDate = previousDate.AddDays(-1);
            if (IsValid(previousDate))
            {
                return previousDate;
            }

            previousDate = previousDate.AddDays(-1);
            if (IsValid(previousDate))
            {
                return previousDate;
            }

            return date.AddDays(-1);
        }

        /// <summary>
        /// Only Saturday and Sunday are excluded; public holidays still count as valid days.
        /// </summary>
        private bool IsValid(DateTime date)
        {
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
        }
    }
}
