/*
 * Stores objects in a static dictionary under their hash code and returns that int as a handle.
 */
using System.Collections.Generic;
using System.Linq;

namespace PelnoTra.Helpers
{
    public class Parameters
    {
        private static Dictionary<int, object> paramList = new Dictionary<int, object>();
        public static int save(object value)
        {
            int hash = value.GetHashCode();
            // An existing key keeps the object that was stored first.
            if (!paramList.ContainsKey(hash))
            {
                paramList.Add(hash, value);
            }
            return hash;
        }
        public static object request(int hash)
        {
            // An unknown handle returns null.
            return paramList.Where(x => x.Key == hash).FirstOrDefault().Value;
        }
    }
}
