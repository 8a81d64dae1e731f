// Stand-in for Android.Manifest (Mono.Android).
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }
}
