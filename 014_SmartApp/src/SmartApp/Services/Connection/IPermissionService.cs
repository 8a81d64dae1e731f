/*
 * Location permission requests for "when in use" and "always". Both take the same pair of
 * callbacks: one asks about each PermissionType and one reacts to a refusal. Each returns whether
 * permission was obtained.
 */
using System;
using System.Threading.Tasks;
using SmartApp.Core.Services;

namespace SmartApp.Core.Services.Connection
{
    public interface IPermissionService
    {
        Task<bool> RequestLocationPermissionsWhenInUseIfNeeded(Func<PermissionType, Task<bool>> onRequestPermissionForRequest, Func<PermissionType, Task> onFailedRequestForPermission);
        Task<bool> RequestLocationPermissionsAlwaysIfNeeded(Func<PermissionType, Task<bool>> onRequestPermissionForRequest, Func<PermissionType, Task> onFailedRequestForPermission);
    }
}
