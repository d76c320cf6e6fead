/*
 * Computes and caches per-day visit statistics for the visitor charts. Fetch steps one day at a
 * time from start to end inclusive and calls Get for each day. Get reads that day's visits from
 * the API and derives page views, distinct visitors and Google-click visits, plus per operating
 * system and per browser counts of both distinct visitors and raw visits. Results for days before
 * today go into a process-wide concurrent cache and are not recomputed, while today is rebuilt on
 * every call.
 */
using Selmelio.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3.Views.VisitorsManager.Tabs
{

    public class VisitorDay
    {
        /// <summary>
        /// Keyed by the exact DateTime passed in, so a date with a time part would not match an
        /// entry stored under midnight.
        /// </summary>
        static ConcurrentDictionary<DateTime, VisitorDay> VisitorCache { get; } = new ConcurrentDictionary<DateTime, VisitorDay>();

        internal static VisitorDay[] Fetch(API api, DateTime startDate, DateTime endDate)
        {

            var loop        = startDate;
            var visitors    = new List<VisitorDay>();
            // Inclusive bound: equal start and end give one day, and an end before the start gives
            // an empty array.
            while (loop <= endDate)
            {
                visitors.Add(VisitorDay.Get(api, loop));
                loop = loop.AddDays(1.0);
            }

            return visitors.ToArray();
        }
        internal static VisitorDay Get(API api, DateTime date)
        {
            // Today and later dates never come from the cache, so their counts reflect visits up
            // to this call.
            if (date < DateTime.Now.Date && VisitorCache.TryGetValue(date, out VisitorDay visitorDay))
                return visitorDay;

            // The window ends one second before the next midnight, covering the whole calendar
            // day.
            var visits      = api.Visitors.Visits.GetVisits(date, date.AddDays(1).AddSeconds(-1));
            var byOS        = visits.GroupBy(v => v.OperatingSystem);
            var byBrowsers  = visits.GroupBy(v => v.Browser);

            var visitor = new VisitorDay
            {
                Date                = date,
                PageViews           = visits.Length.ToDouble(),
                Visitors            = visits.GroupBy(v => v.VisitorId).Count().ToDouble(),
                OperatingSystems    = new Dictionary<VisitorVisit.OperatingSystems, double>(),
                Browsers            = new Dictionary<VisitorVisit.Browsers, double>(),
                AllOperatingSystems = new Dictionary<VisitorVisit.OperatingSystems, double>(),
                AllBrowsers         = new Dictionary<VisitorVisit.Browsers, double>(),
                GoogleClicks        = visits.Count(v => v.QueryString.Keys.Any(k => k == "gclid")).ToDouble()
            };

            foreach(var group in byOS)
            {
                // The OperatingSystems and Browsers dictionaries hold distinct visitors per group,
                // while the All dictionaries filled below hold raw visit counts for the same
                // groups.
                visitor.OperatingSystems[group.Key] = group.GroupBy(g => g.VisitorId).Count().ToDouble();
            }

            foreach (var group in byBrowsers)
            {
                visitor.Browsers[group.Key] = group.GroupBy(g => g.VisitorId).Count().ToDouble();
            }

            foreach (var group in byOS)
            {
                visitor.AllOperatingSystems[group.Key] = group.Count().ToDouble();
            }

            foreach (var group in byBrowsers)
            {
                visitor.AllBrowsers[group.Key] = group.Count().ToDouble();
            }

            if(date < DateTime.Now.Date)
                VisitorCache.TryAdd(date, visitor);
            return visitor;

        }
        public DateTime                                 Date                { get; set; }
        public double                                   Visitors            { get; set; }
        public double                                   PageViews           { get; set; }
        public double                                   GoogleClicks        { get; set; } = 0;
        public Dictionary<VisitorVisit.OperatingSystems, double>    OperatingSystems    { get; set; }
        public Dictionary<VisitorVisit.Browsers, double>            Browsers            { get; set; }

        public Dictionary<VisitorVisit.OperatingSystems, double>    AllOperatingSystems { get; set; }
        public Dictionary<VisitorVisit.Browsers, double>            AllBrowsers         { get; set; }

        /// <summary>
        /// This lookup and the three that follow return 0 for a key with no visits that day, so
        /// callers can ask for every enum value.
        /// </summary>
        public double AllOperatingSystem(VisitorVisit.OperatingSystems os)
        {
            if (AllOperatingSystems.TryGetValue(os, out double value))
                return value;
            return 0.0;
        }
        public double AllBrowser(VisitorVisit.Browsers browser)
        {
            if (AllBrowsers.TryGetValue(browser, out double value))
                return value;
            return 0.0;
        }
        public double OperatingSystem(VisitorVisit.OperatingSystems os)
        {
            if (OperatingSystems.TryGetValue(os, out double value))
                return value;
            return 0.0;
        }
        public double Browser(VisitorVisit.Browsers browser)
        {
            if (Browsers.TryGetValue(browser, out double value))
                return value;
            return 0.0;
        }

        /// <summary>
        /// Three letters of the month name, a space, then the day number; with an English month
        /// name, 10 March becomes Mar 10.
        /// </summary>
        public string Label()
        {
            return Date.Month.MonthName().Left(3) + " " + Date.Day.ToString();
        }
    }
}
