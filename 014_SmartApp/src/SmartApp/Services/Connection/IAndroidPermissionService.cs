/*
 * Android Bluetooth permission handling. The caller passes one callback that asks about each
 * PermissionType and another that handles a refused one, and gets back a success flag. Separately,
 * a request to turn Bluetooth on is raised as an event.
 */
using System;
using System.Threading.Tasks;
using SmartApp.Core.Services;

namespace SmartApp.Core.Services.Connection
{
    public interface IAndroidPermissionService
    {
        event EventHandler PermissionToTurnBluetoothOnRequested;

        void RequestTurnOnBluetoothPermission();

        bool BluetoothPermissionsGranted { get; }

        Task<bool> RequestBluetoothPermissionsIfNeeded(Func<PermissionType, Task<bool>> onRequestPermissionForRequest, Func<PermissionType, Task> onFailedRequestForPermission);

        string GetBluetoothPermissionDeniedTranslationKeyDependingOnAndroidVersion();
    }
}
