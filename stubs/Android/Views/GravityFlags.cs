// Stand-in for Mono.Android: the gravity values the renderers set.
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Start = 8388611,
        End = 8388613
    }
}
