/*
 * Describes how far to shift a calendar entry and applies that shift. From builds a Delta from the
 * request's update type and its year-to-millisecond amounts; Apply then takes the current start
 * and end and fills NewStartDate and NewEndDate, which stay at default(DateTime) until Apply runs.
 * For the Duration update type only the end moves, so the entry is resized; any other type moves
 * start and end by the same amount.
 */
using System;
using System.Data.Common;
using Selmelio.Module;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars {
    public class Delta
    {
        public UpdateTypes UpdateType { get; set; }

        public int Years { get; set; }

        public int Months { get; set; }

        public int Days { get; set; }

        public int Hours { get; set; }

        public int Minutes { get; set; }

        public int Seconds { get; set; }

        public int Milliseconds { get; set; }


        private DateTime _StartDate, _EndDate;

        public DateTime NewStartDate { get; private set; }

        public DateTime NewEndDate { get; private set; }

        public static Delta From(WebsiteRequest req)
        {
            // The update type is read with QInt, while the amounts are read with PInt.
            return new Delta()
            {
                UpdateType = (UpdateTypes)req.QInt("updatetype"),
                Years = req.PInt("years"),
                Months = req.PInt("months"),
                Days = req.PInt("days"),
                Hours = req.PInt("hours"),
                Minutes = req.PInt("minutes"),
                Seconds = req.PInt("seconds"),
                Milliseconds = req.PInt("milliseconds"),
            };
        }

        public void Apply(DateTime startDate, DateTime endDate)
        {
            _StartDate = startDate;
            _EndDate = endDate;
            SetNewStartDate();
            SetNewEndDate();
        }

        private void SetNewStartDate()
        {
            if (UpdateType == UpdateTypes.Duration)
            {
                NewStartDate = _StartDate;
                return;
            }

            // Units are added largest first and each step can clamp the day: 31 January plus
            // Months=1 and Days=1 gives 28 February in a non-leap year, then 1 March.
            NewStartDate = _StartDate.AddYears(Years)
                                     .AddMonths(Months)
                                     .AddDays(Days)
                                     .AddHours(Hours)
                                     .AddMinutes(Minutes)
                                     .AddSeconds(Seconds)
                                     .AddMilliseconds(Milliseconds);
        }

        private void SetNewEndDate()
        {
            NewEndDate = _EndDate.AddYears(Years)
                                 .AddMonths(Months)
                                 .AddDays(Days)
                                 .AddHours(Hours)
                                 .AddMinutes(Minutes)
                                 .AddSeconds(Seconds)
                                 .AddMilliseconds(Milliseconds);
        }
    }
}
