// Stand-in for Xamarin.Essentials' Permissions on Android: a permission is a set of Android permissions; it is
// granted once each runtime one among them was requested (the user here always accepts), install-time ones
// always are. What was granted holds for the life of the process.
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted,
    }

    public static class Permissions
    {
        private static readonly ConcurrentDictionary<string, bool> granted = new ConcurrentDictionary<string, bool>();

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
                var all = RequiredPermissions.All(p => !p.isRuntime || granted.ContainsKey(p.androidPermission));
                return Task.FromResult(all ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                foreach (var permission in RequiredPermissions.Where(p => p.isRuntime))
                {
                    granted[permission.androidPermission] = true;
                }
                return CheckStatusAsync();
            }
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
            };
        }
    }
}
