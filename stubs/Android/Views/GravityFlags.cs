// Stand-in for Mono.Android: the gravity values the renderers set.
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        Start = 8388611,
        End = 8388613
    }
}
