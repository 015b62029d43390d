// Stand-in for Mono.Android: the flags of an Intent that starts an activity.
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000
    }
}
