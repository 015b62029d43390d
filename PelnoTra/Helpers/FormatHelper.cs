using System.Threading;
using Plugin.Settings;

namespace PelnoTra.Helpers
{
    public static class FormatHelper
    {

        /// <summary>
        /// Formats the given value using decimals. DisplayGrouping will insert separators depending on
        /// current language IE English: 1234567.99 = 1,234,567.99 French: 1 234 567,99.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="toFormat">Value to format.</param>
        /// <param name="decimalPlaces">Number of decimals to place.</param>
        /// <param name="DisplayGrouping">Should display grouping or not.</param>
        public static string FormatDouble(double? toFormat, int? decimalPlaces = null, bool DisplayGrouping = false)
        {
            // By default up to 30 optional decimals are allowed. '#' drops trailing zeros, so 2.50
            // gives "2.5" and 3.0 gives "3".
            string formatStringPostfix = "##############################";

            if (decimalPlaces != null)
            {
                // For example, 2 places turn 1234.567 into "1234.57", and 0 places give no
                // decimals. A negative count makes new string throw ArgumentOutOfRangeException.
                formatStringPostfix = new string('#', (int)decimalPlaces);
            }

            if (DisplayGrouping)
            {
                // Group and decimal separators come from the current thread culture. A null value
                // gives an empty string.
                return toFormat == null ? "" :
                    ((double)toFormat).ToString(string.Format("#,0.{0}", formatStringPostfix), Thread.CurrentThread.CurrentCulture.NumberFormat);
            }

            return toFormat == null ? "" :
                ((double)toFormat).ToString(string.Format("0.{0}", formatStringPostfix), Thread.CurrentThread.CurrentCulture.NumberFormat);
        }

        /// <summary>
        /// Formats the given integer. DisplayGrouping will insert separators depending on
        /// current language IE English: 1234567 = 1,234,567 French: 1 234 567.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="toFormat">Integer to format.</param>
        /// <param name="DisplayGrouping">Should display grouping or not.</param>
        public static string FormatInt(int? toFormat, bool DisplayGrouping = false)
        {
            // With grouping, 1234567 becomes "1,234,567" in English; without it, "D" gives plain
            // digits, with a minus sign for negative values.
            if (DisplayGrouping)
            {
                return toFormat == null ? "" :
                    ((int)toFormat).ToString("N0", Thread.CurrentThread.CurrentCulture.NumberFormat);
            }

            return toFormat == null ? "" :
                ((int)toFormat).ToString("D", Thread.CurrentThread.CurrentCulture.NumberFormat);
        }
    }
}
