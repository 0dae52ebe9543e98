// Stand-in for Plugin.DeviceOrientation: the stand-in phone has no orientation to lock.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait
    }

    public interface IDeviceOrientation
    {
        void LockOrientation(DeviceOrientations orientation);
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new FixedOrientation();

        class FixedOrientation : IDeviceOrientation
        {
            /// <summary>
            /// Does nothing here; the real plugin locks the screen orientation.
            /// </summary>
            public void LockOrientation(DeviceOrientations orientation) { }
        }
    }
}
