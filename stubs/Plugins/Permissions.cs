// Stand-in for Plugin.Permissions: the user of the stand-in phone grants every permission.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using StandIn;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Calendar
    }

    /// <summary>
    /// Only Granted and Unknown here. The plugin also has Denied, Disabled and Restricted.
    /// </summary>
    public enum PermissionStatus
    {
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class CalendarPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantedPermissions();

        class GrantedPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

            public bool OpenAppSettings()
            {
                Phone.Show("open: settings");
                return true;
            }
        }
    }
}
