// Stand-in for Mono.Android: the Android.Content.PM flags a launcher activity names in its ActivityAttribute.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        UiMode = 0x200,
        ScreenLayout = 0x100,
        SmallestScreenSize = 0x800
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5
    }
}
