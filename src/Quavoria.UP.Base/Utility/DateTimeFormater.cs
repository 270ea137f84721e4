/*
 * Formats DateTime values with the standard .NET format specifiers and parses them back, each time
 * under a culture built from the name of the current thread's UI culture. The output therefore
 * follows the UI language, not the thread's formatting culture. CreateSpecificCulture turns a
 * neutral name such as "de" into a specific culture, so full date patterns are available. The "u"
 * pattern is the same in every culture and does not shift the time zone, so only the UTC variant
 * converts first.
 */
using Quavoria.UP.Base.LangResources;
using System;
using System.Globalization;

namespace Quavoria.UP.Base.Utility
{
    public static class DateTimeFormater
    {
        public static string UicDate(DateTime t) => t.ToString("d", CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));

        /// <summary>
        /// "dd.MM.yyyy HH:mm"
        /// </summary>
        public static string UicDateShortTime(DateTime t) => t.ToString("g", CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ssZ"
        /// </summary>
        public static string UicUniversalDateShortTime(DateTime t) => t.ToString("u", CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));
        /// <summary>
        /// Converts to UTC before formatting; ToUniversalTime treats a value of Unspecified kind as
        /// local time.
        /// </summary>
        public static string UicUniversalUTCDateShortTime(DateTime t)
        {
            DateTime timeUTC = t.ToUniversalTime();
            return timeUTC.ToString("u", CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));
        }
        /// <summary>
        /// "dd.MM.yyyy HH:mm:ss"
        /// </summary>
        public static string UicDateLongTime(DateTime t) => t.ToString("G", CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));

        /// <summary>
        /// "HH:mm"
        /// </summary>
        public static string UicShortTime(DateTime t) => t.ToString("t", CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));
        /// <summary>
        /// Day and month order is read from the UI culture, and text that does not parse throws
        /// FormatException.
        /// </summary>
        public static DateTime Parse(string timeString)
        {
            return DateTime.Parse(timeString, CultureInfo.CreateSpecificCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));
        }
    }
}
