using System.Collections.Generic;
using PelnoTra.Models;

namespace PelnoTra.LOVs
{
    /// <summary>
    /// Lists of values (pick lists) built from the options the server sends.
    /// </summary>
    public static class NotchValueExtensions
    {
        public static List<NotchValue> GetListWithDefault(this List<NotchValue> list, long? id, string name)
        {
            return NotchValue.GetListWithDefault(list, id, name);
        }
    }
}
