using System.Globalization;

namespace Selmelio.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date that stands for no date: DateTime.MinValue, which is also what an unreadable
        /// date converts to.
        /// </summary>
        public static DateTime Never => DateTime.MinValue;

        public const string DashedFormat = "yyyy-MM-dd-HH-mm-ss";

        public static bool IsNever(this DateTime value)
        {
            return value.Date == Never.Date;
        }

        /// <summary>
        /// Sortable, culture-free date, with the time when includeTime: 2024-03-05 or
        /// 2024-03-05T14:30:00.
        /// </summary>
        public static string ToUniversalDate(this DateTime value, bool includeTime = false)
        {
            return value.ToString(includeTime ? "yyyy'-'MM'-'dd'T'HH':'mm':'ss" : "yyyy'-'MM'-'dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Digits only, fit for a file name suffix: 20240305143000.
        /// </summary>
        public static string ToTimeStamp(this DateTime value)
        {
            return value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time since value in its two largest units: "just now", "5 minutes ago",
        /// "2 hours 5 minutes ago", "3 days 4 hours ago"; a date in the future reads "from now".
        /// </summary>
        public static string SinceDetailed(this DateTime value)
        {
            var span = DateTime.Now - value;
            var suffix = span < TimeSpan.Zero ? " from now" : " ago";
            span = span.Duration();
            if (span.TotalMinutes < 1)
            {
                return "just now";
            }
            var counts = new[] { span.Days / 365, span.Days % 365, span.Hours, span.Minutes };
            var units = new[] { "year", "day", "hour", "minute" };
            var first = Array.FindIndex(counts, c => c > 0);
            var parts = new List<string>();
            for (var i = first; i < counts.Length && i < first + 2; i++)
            {
                if (counts[i] > 0) parts.Add(counts[i] + " " + units[i] + (counts[i] == 1 ? string.Empty : "s"));
            }
            return string.Join(" ", parts) + suffix;
        }

        /// <summary>
        /// The date as month/day/year without leading zeros: 1/2/2024.
        /// </summary>
        public static string ToSimpleDateFormat(this DateTime value)
        {
            return value.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when value is later than other.
        /// </summary>
        public static bool IsAfter(this DateTime value, DateTime other)
        {
            return value > other;
        }

        /// <summary>
        /// True when value lies within from and to, both ends included.
        /// </summary>
        public static bool IsBetween(this DateTime value, DateTime from, DateTime to)
        {
            return value >= from && value <= to;
        }

        /// <summary>
        /// Date and time with dashes only, fit for a file name: 2024-03-05-14-30-00.
        /// </summary>
        public static string Dashed(this DateTime value)
        {
            return value.ToString(DashedFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 2024-03-05
        /// </summary>
        public static string DashedDate(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 2024-03-05 14:30:00
        /// </summary>
        public static string DashedDateTime(this DateTime value)
        {
            return value.ToString(Converters.DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as a date or date-time input field takes it: 2024-03-05T14:30.
        /// </summary>
        public static string ToInputFormat(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ISO 8601 without a zone, read as local time: 2024-03-05T14:30:00.
        /// </summary>
        public static string ToIso8601(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when value is earlier than other.
        /// </summary>
        public static bool IsBefore(this DateTime value, DateTime other)
        {
            return value < other;
        }

        /// <summary>
        /// The date and time in the database's text form, 2024-03-05 14:30:00. With end set, the
        /// last second of that day is given instead, 2024-03-05 23:59:59, so the date can close a
        /// range.
        /// </summary>
        public static string ToDatabaseDateTime(this DateTime value, bool end = false)
        {
            if (end)
            {
                value = value.Date.AddDays(1).AddSeconds(-1);
            }
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The span in hours, minutes and seconds, leaving out leading zero parts: "1h 2m 3s",
        /// "2m 3s", "3s".
        /// </summary>
        public static string ToFriendlyDetailed(this TimeSpan value)
        {
            var hours = (int)value.TotalHours;
            if (hours > 0) return $"{hours}h {value.Minutes}m {value.Seconds}s";
            if (value.Minutes > 0) return $"{value.Minutes}m {value.Seconds}s";
            return $"{value.Seconds}s";
        }
    } // DateTimeExtensions
} // Selmelio.Core
