using System.Collections.Generic;
using Android;
using Xamarin.Essentials;

namespace SmartApp.Droid.Services
{
    /// <summary>
    /// The Bluetooth permissions of Android 12 (API 31) and above: scanning for the sound processors and connecting to them.
    /// </summary>
    public class BluetoothScanPermission : Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            => new List<(string androidPermission, bool isRuntime)>
            {
                (Manifest.Permission.BluetoothScan, true),
                (Manifest.Permission.BluetoothConnect, true),
            }.ToArray();
    }
}
