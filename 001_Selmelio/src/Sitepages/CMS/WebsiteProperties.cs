/*
 * Exposes website-wide properties, chiefly a version string built lazily from a timestamp stored
 * in the website assembly file.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using System;
using System.IO;

namespace Selmelio.Sitepages.CMS
{
    public class WebsiteProperties
    {
        public iWebsite WEBSITE { get; }
        public int AccountSessionTimeout = 120;
        public WebsiteProperties(iWebsite website)
        {
            WEBSITE = website;
            _Version = ApplicationExtensions.GetLazy<string>(VersionGetter);
        }
        private Lazy<string> _Version { get; }
        public string Version => _Version.Value;
        /// <summary>
        /// Formats the build date as X.yy.month.day, with no leading zero on the month or day.
        /// </summary>
        private string VersionGetter()
        {
            DateTime buildDate = BuildDate();
            string year = buildDate.Year.ToString().Right(2);
            string month = buildDate.Month.ToString();
            string day = buildDate.Day.ToString();
            return $"X.{year}.{month}.{day}";
        }
        /// <summary>
        /// Looks for the assembly under /bin first, then at the root, and falls back to a fixed
        /// date when neither file exists.
        /// </summary>
        private DateTime BuildDate()
        {
            string filePath = WEBSITE.FILESYSTEM.castLocalFile("/bin/selmelio.website.dll");
            if (!WEBSITE.FILESYSTEM.fileExists(filePath))
            {
                filePath = WEBSITE.FILESYSTEM.castLocalFile("selmelio.website.dll");
            }
            if (!WEBSITE.FILESYSTEM.fileExists(filePath))
            {
                return new DateTime(2000, 1, 1);
            }
            // Only the first 2048 bytes are read, so both offsets below must land inside that
            // buffer.
            var b = new byte[2048];
            using (var s = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                s.Read(b, 0, 2048);
            // Reads a 32-bit offset at byte 60, then the 32-bit value 8 bytes past that offset,
            // and treats it as seconds since the Unix epoch in UTC before converting it to local
            // time.
            var i = BitConverter.ToInt32(b, 60);
            var c = BitConverter.ToInt32(b, i + 8);
            var d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var t = d.AddSeconds(c);


            TimeZoneInfo localTimeZone =
                TimeZoneInfo.Local;

            return TimeZoneInfo.ConvertTimeFromUtc(t, localTimeZone);
        }
    }
}
