// Stand-in for Realm (namespace Realms): the attributes the app's Realm objects carry.
using System;

namespace Realms
{
    /// <summary>The property whose value Find looks objects up by.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>A property that is not saved in the database file.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}
