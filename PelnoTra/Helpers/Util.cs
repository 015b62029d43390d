/*
 * Static helpers for a Xamarin.Forms UI. They cover awaiting work posted to the main thread,
 * removing a page from a navigation stack, blending two colours, finding every index of a
 * substring and formatting elapsed time as English text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelnoTra.Helpers
{
    public static class Util
    {
        /// <summary>
        /// The task completes after the action runs on the main thread, or faults with the
        /// exception the action threw.
        /// </summary>
        public static Task BeginInvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }

        public static async Task<bool> RemovePageCleanly(INavigation navigation, Page pageToRemove)
        {
            // The top page is popped with PopAsync, a page lower down is removed with RemovePage,
            // and an absent page is left alone; the result is true in every case.
            if (navigation.NavigationStack.Contains(pageToRemove))
                if (navigation.NavigationStack.Last() != pageToRemove)
                    navigation.RemovePage(pageToRemove);
                else
                    await navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Return a tint of the color provided, with the tint amount (from 0 to 1)
        /// </summary>
        /// <param name="source">The color to tint</param> 
        /// <param name="tint">The color to use to tint the other color</param>
        /// <returns>A tint of the color provided</returns>
        public static Color Tint(Color source, Color tint, double amount)
        {
            // Each channel is interpolated linearly: amount 0 gives source and 1 gives tint. For
            // example, R 1.0 and 0.0 at 0.25 give 0.75. Alpha is not carried over, since FromRgb
            // builds an opaque colour.
            var sr = source.R * (1.0 - amount);
            var sg = source.G * (1.0 - amount);
            var sb = source.B * (1.0 - amount);

            var tr = tint.R * amount;
            var tg = tint.G * amount;
            var tb = tint.B * amount;

            var resultR = sr + tr;
            var resultG = sg + tg;
            var resultB = sb + tb;

            return Color.FromRgb(resultR, resultG, resultB);
        }

        public static List<int> AllIndexesOf(this string str, string value, StringComparison comparisonType)
        {
            var indexes = new List<int>();
            if (String.IsNullOrEmpty(str))
                return indexes;
            if (String.IsNullOrEmpty(value))
                return indexes;
            // The search resumes at the end of each match, so overlapping matches are not counted:
            // "aaaa" searched for "aa" gives [0, 2].
            for (int index = 0; ;index += value.Length)
            {
                index = str.IndexOf(value, index, comparisonType);
                if (index == -1)
                    return indexes;
                indexes.Add(index);
            }
        }

        public static string GetElapsedTime(DateTime datetime)
        {
            var now = DateTime.Now;
            // The current time is converted to UTC, so datetime is compared as a UTC value.
            now = now.ToUniversalTime();
            var span = now.Subtract(datetime);
            // Adding the span to 1 January of year 1 turns it into calendar fields, and
            // subtracting 1 from year, month and day gives whole counts. For example, 1 day 3
            // hours gives day 2 and hour 3, which prints "Yesterday".
            var date = DateTime.MinValue + span;

            return ProcessPeriod(date.Year - 1, date.Month - 1, "year") ??
                ProcessPeriod(date.Month - 1, date.Day - 1, "month") ??
                ProcessPeriod(date.Day - 1, date.Hour, "day", "Yesterday") ??
                ProcessPeriod(date.Hour, date.Minute, "hour") ??
                ProcessPeriod(date.Minute, date.Second, "minute") ??
                ProcessPeriod(date.Second, 0, "second") ??
                "Right now";
        }

        /// <summary>
        /// Zero returns null, so the ?? chain falls through to the next smaller unit. A value of 1
        /// uses singularName when given, otherwise "A" or "An" for names starting with 'h'. A
        /// nonzero subValue adds "About", so 40 days prints "About a month ago".
        /// </summary>
        private static string ProcessPeriod(int value, int subValue, string name, string singularName = null)
        {
            if (value == 0)
                return null;

            if (value == 1)
            {
                if (!String.IsNullOrEmpty(singularName))
                    return singularName;
                var an = name[0] == 'h' ? "n" : String.Empty;
                return subValue == 0 ? $"A{an} {name} ago" : $"About a{an} {name} ago";
            }

            return subValue == 0 ? $"{value} {name}s ago" : $"About {value} {name}s ago";
        }
    }
}
