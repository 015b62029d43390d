// Stand-in for Plugin.Permissions: each permission's status is Unknown until the app requests it,
// then the answer the user gives to the request (asked through DisplayAlert on the main page).
// Checks return completed tasks, since the app reads their Result inside property getters. The
// answers belong to the app's install: its data folder.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only four of the plugin's permissions are here.
    /// </summary>
    public enum Permission
    {
        Camera,
        Location,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera) { }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location) { }
    }

    public class PhotosPermission : BasePermission
    {
        public PhotosPermission() : base(Permission.Photos) { }
    }

    public class StoragePermission : BasePermission
    {
        public StoragePermission() : base(Permission.Storage) { }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    class PermissionsImplementation : IPermissions
    {
        /// <summary>
        /// Answers live only in memory, keyed by data folder and permission, so they are lost when
        /// the process ends, while the system keeps granted permissions across restarts.
        /// </summary>
        readonly Dictionary<(string, Permission), PermissionStatus> statuses = new Dictionary<(string, Permission), PermissionStatus>();

        PermissionStatus Status(Permission permission)
        {
            lock (statuses)
            {
                return statuses.TryGetValue((Xamarin.Essentials.FileSystem.AppDataDirectory, permission), out PermissionStatus status) ? status : PermissionStatus.Unknown;
            }
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(Status(new T().Permission));
        }

        public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            Permission permission = new T().Permission;
            if (Status(permission) == PermissionStatus.Granted)
            {
                return PermissionStatus.Granted;
            }
            // A yes/no alert takes the place of the system permission dialog; once a permission is
            // granted, no alert shows again.
            bool allow = await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(
                "Permission request", $"Allow the app to use {permission.ToString().ToLower()}?", "Allow", "Deny"));
            PermissionStatus status = allow ? PermissionStatus.Granted : PermissionStatus.Denied;
            lock (statuses)
            {
                statuses[(Xamarin.Essentials.FileSystem.AppDataDirectory, permission)] = status;
            }
            return status;
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(Status(permission) == PermissionStatus.Denied);
        }
    }
}
