/*
 * Wraps Xamarin.Essentials permission checks for Bluetooth and notifications and chooses different
 * Android permissions depending on the OS version. RequestBluetoothPermissionsIfNeeded asks the
 * caller, through a callback, whether to go ahead before showing the system prompt. It stores the
 * outcome in BluetoothPermissionsGranted, and if that is false it calls the failure callback. The
 * private nested classes list the Android runtime permissions that Essentials checks or requests
 * for each permission type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;
using Android.OS;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using SmartApp.Droid.Services;
using Xamarin.Essentials;
using Permissions = Xamarin.Essentials.Permissions;

namespace SmartApp.View.Droid.Services
{
    internal class PermissionService : PermissionServiceBase, IAndroidPermissionService
    {
        public event EventHandler OnReadPhoneStatePermissionsGranted;
        public event EventHandler PermissionToTurnBluetoothOnRequested;
        public event EventHandler PermissionToScheduleExactAlarmsRequested;

        public bool BluetoothPermissionsGranted { get; private set; }

        /// <summary>
        /// The first callback gets PermissionType.Bluetooth, and its result decides whether the
        /// system request is made. On any path that ends without a grant, the second callback runs
        /// before false is returned.
        /// </summary>
        public async Task<bool> RequestBluetoothPermissionsIfNeeded(Func<PermissionType, Task<bool>> onRequestPermissionForRequest,
            Func<PermissionType, Task> onFailedRequestForPermission)
        {
            PermissionStatus permission;

            // Android 12 (API 31, S) added the dedicated Bluetooth scan and connect permissions.
            // Earlier versions tie Bluetooth scanning to location access instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // Already granted: no callback runs and no system prompt is shown.
                if (await Permissions.CheckStatusAsync<BluetoothConnectPermission>() == PermissionStatus.Granted)
                {
                    BluetoothPermissionsGranted = true;
                }

                else if (await onRequestPermissionForRequest(PermissionType.Bluetooth))
                {
                    permission = await Permissions.RequestAsync<SmartApp.Droid.Services.BluetoothScanPermission>();
                    BluetoothPermissionsGranted = permission == PermissionStatus.Granted;                    
                }
                          
            }
            else
            {
                // Before API 31 the status is not checked first, so the request always goes
                // through the caller's callback and the system request.
                if (await onRequestPermissionForRequest(PermissionType.Bluetooth))
                {
                    // Before Android 12, location permission is required to discover nearby
                    // Bluetooth devices.
                    permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    BluetoothPermissionsGranted = permission == PermissionStatus.Granted;
                }

            }
            if (!BluetoothPermissionsGranted)
            {
                await onFailedRequestForPermission(PermissionType.Bluetooth);
            }

            return BluetoothPermissionsGranted;
        }

        public void RequestTurnOnBluetoothPermission()
        {
            // Raised with null event args; the subscribers decide how to ask the user to switch
            // Bluetooth on.
            this.PermissionToTurnBluetoothOnRequested?.Invoke(this, null);
        }

        public string GetBluetoothPermissionDeniedTranslationKeyDependingOnAndroidVersion()
        {
            // If the OS is before Android 12 (Api 31), we are not able to display a dialog asking the user to grant us the permission.
            // IN Android S and above, we do not need to ask for location data
            if (Build.VERSION.SdkInt < BuildVersionCodes.S)
            {
                // User did refuse to enable location, and can not be asked about this again. Please inform the user he can at any time change this setting
                return "Notification.Location.PairingRationalSetting.Text";
            }

            // User did refuse to enable bluetooth, and can not be asked about this again. Please inform the user he can at any time change this setting
            return "System.Notification.Bluetooth.Permission.Text";
        }

        /// <summary>
        /// Checks the status without prompting, so this can be called at any time without showing
        /// UI.
        /// </summary>
        public async Task<bool> NotificationPermissionsAreGranted() =>
            await Permissions.CheckStatusAsync<ReadPostNotificationsPermission>() == PermissionStatus.Granted;

        /// <summary>
        /// Lists both scan and connect; Essentials reports Granted only if every listed permission
        /// is granted.
        /// </summary>
        private class BluetoothConnectPermission : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
                => new List<(string androidPermission, bool isRuntime)>
                {
                    (Manifest.Permission.BluetoothScan, true),
                    (Manifest.Permission.BluetoothConnect, true),
                }.ToArray();
        }

        /// <summary>
        /// Holds the phone-numbers permission as a single runtime entry.
        /// </summary>
        private class ReadPhoneNumbersPermission : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    var permissions = new List<(string androidPermission, bool isRuntime)>();
                     permissions.Add((Manifest.Permission.ReadPhoneNumbers, true));
                    return permissions.ToArray();
                }
            }
        }

        /// <summary>
        /// Holds the read-phone-state permission as a single runtime entry.
        /// </summary>
        private class ReadPhoneStatePermission : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    var permissions = new List<(string androidPermission, bool isRuntime)>();
                    permissions.Add((Manifest.Permission.ReadPhoneState, true));
                    return permissions.ToArray();
                }
            }
        }

        /// <summary>
        /// Holds the post-notifications permission as a single runtime entry, used by
        /// NotificationPermissionsAreGranted.
        /// </summary>
        private class ReadPostNotificationsPermission : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    var permissions = new List<(string androidPermission, bool isRuntime)>();
                    permissions.Add((Manifest.Permission.PostNotifications, true));
                    return permissions.ToArray();
                }
            }
        }
    }
}
