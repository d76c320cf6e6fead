using System.Globalization;

namespace Selmelio.Core
{
    public static class NumberExtensions
    {
        /// <summary>
        /// A random number from min to max, both included: 0.RandomNumber(9) gives 0 to 9.
        /// </summary>
        public static int RandomNumber(this int min, int max)
        {
            return System.Random.Shared.Next(min, max + 1);
        }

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

        /// <summary>
        /// 0 for null.
        /// </summary>
        public static double ToDouble(this int? value)
        {
            return value ?? 0;
        }

        public static bool ToBool(this int value)
        {
            return value != 0;
        }

        public static bool ToBoolean(this int value)
        {
            return value != 0;
        }

        public static int ToInteger(this bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// The default when the value is 0, as for int.
        /// </summary>
        public static double OrDefault(this double value, double defaultValue)
        {
            return value == 0 ? defaultValue : value;
        }

        /// <summary>
        /// value, or defaultValue when value is 0 (unset).
        /// </summary>
        public static int OrDefault(this int value, int defaultValue)
        {
            return value == 0 ? defaultValue : value;
        }

        /// <summary>
        /// True when value lies within from and to, both ends included.
        /// </summary>
        public static bool IsBetween(this int value, int from, int to)
        {
            return value >= from && value <= to;
        }

        /// <summary>
        /// The English name of the month of that number, 1 to 12: 3 gives "March".
        /// </summary>
        public static string MonthName(this int month)
        {
            return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
        }

        /// <summary>
        /// value, or the getter's result when value is 0 (unset); the getter runs only then.
        /// </summary>
        public static int OrDefault(this int value, Func<int> defaultValueGetter)
        {
            return value == 0 ? defaultValueGetter() : value;
        }

        /// <summary>
        /// A random string of length letters and digits (64.RandomString()), drawn from a
        /// cryptographic source so that it can serve as a code that cannot be guessed.
        /// </summary>
        public static string RandomString(this int length)
        {
            const string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return System.Security.Cryptography.RandomNumberGenerator.GetString(characters, System.Math.Max(0, length));
        }

        /// <summary>
        /// value as a percentage of total; 0 when total is 0.
        /// </summary>
        public static double ToPercentageOf(this double value, double total)
        {
            return total == 0 ? 0 : value / total * 100;
        }

        /// <summary>
        /// The number as an int, clamped to the int range.
        /// </summary>
        /// <summary>
        /// The nearest whole number: 2.5 gives 3, -2.5 gives -3.
        /// </summary>
        public static int ToInteger(this double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static int ToInteger(this long value)
        {
            return (int)Math.Clamp(value, int.MinValue, int.MaxValue);
        }
    } // NumberExtensions
} // Selmelio.Core
