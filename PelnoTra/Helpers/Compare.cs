using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;

namespace PelnoTra.Helpers
{
    public static class Compare
    {
        /// <summary>
        /// Compares the two enumerables using SequenceEqual. Returns true if they are both null.
        /// </summary>
        /// <returns><c>true</c>, if equal was sequenced, <c>false</c> otherwise.</returns>
        /// <param name="list1">List1.</param>
        /// <param name="list2">List2.</param>
        /// <param name="comparer">Comparer.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool SequenceEqual<T>(IEnumerable<T> list1, IEnumerable<T> list2, IEqualityComparer<T> comparer = null)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }

            // Once the both-null case is handled, exactly one null argument makes the sequences
            // unequal.
            if (list1 == null && list2 != null)
            {
                return false;
            }

            if (list1 != null && list2 == null)
            {
                return false;
            }

            // Order and length must both match. Without a comparer, EqualityComparer<T>.Default is
            // used.
            return comparer == null ? list1.SequenceEqual(list2) : list1.SequenceEqual(list2, comparer);
        }
    }
}
