/*
 * Checks a location permission through Xamarin.Essentials and, when it is not granted yet, asks
 * the caller's callback before asking the system. Both public methods pass to one generic helper.
 * They differ only in the permission class and the PermissionType they hand on. Whenever the
 * result is not granted, the failure callback runs, whether the callback declined or the system
 * request was refused.
 */
using System;
using System.Threading.Tasks;
using SmartApp.Core.Services.Connection;
using Xamarin.Essentials;

namespace SmartApp.Droid.Services
{
    /// <summary>
    /// The location permissions: each is asked for only when not granted yet, and only once the user has agreed to be asked.
    /// </summary>
    public abstract class PermissionServiceBase : IPermissionService
    {
        public Task<bool> RequestLocationPermissionsWhenInUseIfNeeded(Func<PermissionType, Task<bool>> onRequestPermissionForRequest,
            Func<PermissionType, Task> onFailedRequestForPermission) =>
            RequestPermissionIfNeeded<Permissions.LocationWhenInUse>(PermissionType.LocationInUse, onRequestPermissionForRequest, onFailedRequestForPermission);

        public Task<bool> RequestLocationPermissionsAlwaysIfNeeded(Func<PermissionType, Task<bool>> onRequestPermissionForRequest,
            Func<PermissionType, Task> onFailedRequestForPermission) =>
            RequestPermissionIfNeeded<Permissions.LocationAlways>(PermissionType.LocationAlways, onRequestPermissionForRequest, onFailedRequestForPermission);

        private static async Task<bool> RequestPermissionIfNeeded<TPermission>(PermissionType permissionType,
            Func<PermissionType, Task<bool>> onRequestPermissionForRequest, Func<PermissionType, Task> onFailedRequestForPermission)
            where TPermission : Permissions.BasePermission, new()
        {
            // An already granted permission returns true at once, and neither callback runs.
            if (await Permissions.CheckStatusAsync<TPermission>() == PermissionStatus.Granted)
            {
                return true;
            }

            // The && short-circuits, so when the callback returns false RequestAsync is never
            // called and no system dialog appears; the outcome is then false.
            var granted = await onRequestPermissionForRequest(permissionType)
                && await Permissions.RequestAsync<TPermission>() == PermissionStatus.Granted;

            if (!granted)
            {
                // This is awaited before returning, so the caller gets false only after the
                // failure handling has finished.
                await onFailedRequestForPermission(permissionType);
            }

            return granted;
        }
    }
}
