/*
 * Maps between Color enum values and their lower-case names, and picks random names from a fixed
 * list of 26 colour names.
 */
namespace Selmelio.Sitepages.CMS {
    public static class Colors
    {
        public static readonly string[] All = new string[] { "blue", "green", "purple", "gray", "mediumgreen", "lightgreen", "lightcyan", "lightblue", "lightpurple", "lightgray", "lightyellow", "lightrose", "lightred", "lightpink", "mediumgray", "yellow", "rose", "red", "pink", "darkgray", "brown", "gray-dark", "indigo", "lime", "orange", "teal" };

        public static string ToName(this Color color)
        {
            return color.ToString("g").ToLowerInvariant();
        }

        public static Color ToColor(this string colorName)
        {
            colorName = colorName.ToLowerInvariant();
            // Unknown names fall back to Gray. For example, "RED" is lowered to "red" and returns
            // the member whose lower-cased name equals it.
            Color color = Color.Gray;
            foreach (Color c in Enum.GetValues(typeof(Color)))
            {
                if (c.ToName() == colorName)
                {
                    color = c;
                    break;
                }
            }
            return color;
        }

        public static string Random()
        {
            var randomNumber = getRandomNumber(0, All.Length - 1);
            return All[randomNumber];
        }
        static int getRandomNumber(int fMin, int fMax)
        {
            Random rand = new Random();
            // Next excludes its upper bound, so the +1 makes fMax reachable: with 26 names the
            // index ranges from 0 to 25.
            return rand.Next(fMin, fMax + 1);
        }
    }
}
