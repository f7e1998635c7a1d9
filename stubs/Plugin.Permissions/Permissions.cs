// Stand-in for Plugin.Permissions (not to be had here): a request is answered from the Android
// stand-in's location permission (IXRETIX_LOCATION=denied refuses it).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        LocationWhenInUse
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.ToDictionary(p => p, p => AndroidSystem.LocationGranted ? PermissionStatus.Granted : PermissionStatus.Denied));
    }
}
