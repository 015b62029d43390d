// Stand-in for Plugin.DeviceOrientation: the device's orientation (portrait, as the phone's text
// screen stands) and the lock the app puts on it, kept until it is unlocked.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }
        void LockOrientation(DeviceOrientations orientation);
        void UnlockOrientation();
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new DeviceOrientationImplementation();
    }

    class DeviceOrientationImplementation : IDeviceOrientation
    {
        DeviceOrientations? lockedOrientation;

        public DeviceOrientations CurrentOrientation => lockedOrientation ?? DeviceOrientations.Portrait;

        public void LockOrientation(DeviceOrientations orientation)
        {
            lockedOrientation = orientation;
        }

        public void UnlockOrientation()
        {
            lockedOrientation = null;
        }
    }
}
