// Stand-in for Xamarin.Essentials' DeviceInfo on Android: the phone the app runs on, the Android stand-in's (its
// platform and Android release; a physical phone, not an emulator), and the platforms a device can be, compared by value.
using Android.OS;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : System.IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform(nameof(Android));

        public static DevicePlatform iOS { get; } = new DevicePlatform(nameof(iOS));

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual,
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Physical here; Essentials reports Virtual on an emulator.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => Build.VERSION.Release;
    }
}
