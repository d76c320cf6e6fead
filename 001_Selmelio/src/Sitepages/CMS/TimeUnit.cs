/*
 * Recurring schedules. Each TimeUnitBase subclass defines how to step a date forward and back, and
 * ToSchedule repeats the forward step to list dates. TimeUnits holds one instance of each kind,
 * created once at type initialization, and finds them by enum value or integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Sitepages.CMS {
    public abstract class TimeUnitBase : TimeUnit
    {

        public abstract DateTime NextDate(DateTime date);

        public abstract DateTime PreviousDate(DateTime date);
        
        public TimeUnitBase(TimeUnitTypes value, string name)
        {
            Value = value;
            Name = name;
        }

        public TimeUnitTypes Value { get; }

        public string Name { get; }

        /// <summary>
        /// The starting date is always the first entry. Each later date comes from NextDate on the
        /// one before, so numberOfDates 3 gives [start, Next(start), Next(Next(start))]. A count of
        /// zero or less still returns the one-item list.
        /// </summary>
        public List<DateTime> ToSchedule(DateTime startingDate, int numberOfDates)
        {
            var list = new List<DateTime>();
            list.Add(startingDate);
            var date = startingDate;
            for (var n = 1; n < numberOfDates; n++)
            {
                date = NextDate(date);
                list.Add(date);
            }
            return list;
        }
    }


    public static class TimeUnits
    {
        private static List<TimeUnit> AllGetter()
        {
            return new List<TimeUnit>
            {
                new TimeUnitDaily(TimeUnitTypes.Daily, "Daily"),
                new TimeUnitDailyExcludingWeekends(TimeUnitTypes.DailyExcludingWeekends, "Daily (Excluding Weekends)"),
                new TimeUnitWeekly(TimeUnitTypes.Weekly, "Weekly"),
                new TimeUnitBiWeekly(TimeUnitTypes.BiWeekly, "Bi-Weekly"),
                new TimeUnitSemiMonthly(TimeUnitTypes.SemiMonthly, "Semi-Monthly"),
                new TimeUnitMonthly(TimeUnitTypes.Monthly, "Monthly"),
                new TimeUnitSemiAnually(TimeUnitTypes.SemiAnually, "Semi-Anually"),
                new TimeUnitAnually(TimeUnitTypes.Anually, "Anually"),
            };
        }

        /// <summary>
        /// Returns the first unit whose Value matches, or null when none does.
        /// </summary>
        public static TimeUnit Get(TimeUnitTypes value) {
            return All.FirstOrDefault(tu => tu.Value == value);
        }

        /// <summary>
        /// Any integer is cast to TimeUnitTypes. A value matching no entry in All makes Get return
        /// null.
        /// </summary>
        public static TimeUnit Get(int value) {
            var b = TimeUnitTypes.Daily;
            try {
                b = (TimeUnitTypes)value;
            }
            catch { }
            return Get(b);
        }

        /// <summary>
        /// Built once at type initialization in the order AllGetter lists the units. Get returns
        /// the first match in that order.
        /// </summary>
        public static List<TimeUnit> All { get; } = AllGetter();
    }
}
