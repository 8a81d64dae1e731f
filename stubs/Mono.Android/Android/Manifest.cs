// Stand-in for Android.Manifest (Mono.Android).
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}
