// Stand-in for Xamarin.Essentials' Permissions on Android: a permission is a set of Android permissions; it is
// granted when the app holds each runtime one among them (Context.CheckSelfPermission of the Android stand-in),
// install-time ones always are. A request shows no dialog: the user answers as the phone's permission state says
// (granted unless a test refused it), so Essentials and Android agree.
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted,
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public abstract class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions { get; } = new (string, bool)[0];

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                var all = RequiredPermissions.All(p => !p.isRuntime
                    || Application.Context.CheckSelfPermission(p.androidPermission) == Permission.Granted);
                return Task.FromResult(all ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
            };
        }

        public class LocationAlways : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
                ("android.permission.ACCESS_BACKGROUND_LOCATION", true),
            };
        }
    }
}
