using System.Globalization;

namespace Selmelio.Core
{
    public static class NumberExtensions
    {
        /// <summary>
        /// The number with at least digits digits, padded with zeros: 7 with 2 gives "07".
        /// </summary>
        public static string FormatDigits(this int value, int digits)
        {
            return value.ToString("D" + digits, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(this int value)
        {
            return value;
        }

        public static bool ToBool(this int value)
        {
            return value != 0;
        }

        public static int ToInteger(this bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// value as a percentage of total; 0 when total is 0.
        /// </summary>
        public static double ToPercentageOf(this double value, double total)
        {
            return total == 0 ? 0 : value / total * 100;
        }
    } // NumberExtensions
} // Selmelio.Core
