/*
 * Checks and requests runtime permissions for camera, photos, location and storage, and all four
 * follow one flow. A granted status returns true, with an optional confirmation alert. An Unknown
 * status, or Denied on Android, leads to a real request, with an explanation alert first when the
 * platform says one should be shown. Any status still not granted ends in a dialog offering a jump
 * to the matching system settings page, and the method returns false whatever the user picks.
 */
using System;
using System.Threading.Tasks;
using PelnoTra.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace PelnoTra.Helpers
{
    public static class PermissionRequests
    {
        /// <summary>
        /// DisplayOnEnabled shows a confirmation alert only when the permission was already
        /// granted; a request granted just now returns silently.
        /// </summary>
        public static async Task<bool> CameraPermission(bool DisplayOnEnabled = false)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (status == PermissionStatus.Granted)
            {
                if (DisplayOnEnabled)
                {
                    await UserDialogs.Instance.AlertAsync("Camera permission is granted", "Permission granted");
                }
                return true;
            }
            // On iOS a Denied status, and Restricted on any platform, skip the request and go
            // straight to the settings dialog.
            if (status == PermissionStatus.Unknown || (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.Android))
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    await UserDialogs.Instance.AlertAsync("App requires camera permissions", "Permission required");
                }
                // After the request only Granted returns true; any other result drops through to
                // the settings dialog.
                status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }

            // The status name is lowercased into the text, so Denied gives "Camera permission is
            // denied" with the title "Permission denied".
            string message = $"Camera permission is {status.ToString().ToLower()}";

            if (Device.RuntimePlatform == Device.iOS)
            {
                message += " (Changing app permissions will trigger app restart)";
            }

            // The method reports false even when the user picks "To settings", so a permission
            // changed in settings is seen only by a later call.
            if (await UserDialogs.Instance.ConfirmAsync(message, $"Permission {status.ToString().ToLower()}", "To settings", "Cancel"))
            {
                DependencyService.Get<IApplicationLinks>().CameraSettings();
            }
            return false;
        }

        /// <summary>
        /// Mirrors CameraPermission for photo library access, with PhotosSettings as the settings
        /// target.
        /// </summary>
        public static async Task<bool> PhotosPermission(bool DisplayOnEnabled = false)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
            if (status == PermissionStatus.Granted)
            {
                if (DisplayOnEnabled)
                {
                    await UserDialogs.Instance.AlertAsync("Photos permission is granted", "Permission granted");
                }
                return true;
            }
            if (status == PermissionStatus.Unknown || (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.Android))
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                {
                    await UserDialogs.Instance.AlertAsync("App requires photos permissions", "Permission required");
                }
                status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }

            string message = $"Photos permission is {status.ToString().ToLower()}";

            if (Device.RuntimePlatform == Device.iOS)
            {
                message += " (Changing app permissions will trigger app restart)";
            }

            if (await UserDialogs.Instance.ConfirmAsync(message, $"Permission {status.ToString().ToLower()}", "To settings", "Cancel"))
            {
                DependencyService.Get<IApplicationLinks>().PhotosSettings();
            }
            return false;
        }

        /// <summary>
        /// Same flow as CameraPermission, plus an extra branch for when location services are
        /// switched off.
        /// </summary>
        public static async Task<bool> LocationPermission(bool DisplayOnEnabled = false)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

            // Reads the status again, and this second result is the one used.
            status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            if (status == PermissionStatus.Granted)
            {
                if (DisplayOnEnabled)
                {
                    await UserDialogs.Instance.AlertAsync("Location services permission is granted", "Permission granted");
                }
                return true;
            }
            if (status == PermissionStatus.Unknown || (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.Android))
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                {
                    await UserDialogs.Instance.AlertAsync("App requires location services permissions", "Permission required");
                }
                status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }
            // Disabled opens the location services settings page; any other refusal opens the
            // app's own settings.
            if (status == PermissionStatus.Disabled)
            {
                if (await UserDialogs.Instance.ConfirmAsync("Location services are disabled", "Permission disabled", "To settings", "Cancel"))
                {
                    DependencyService.Get<IApplicationLinks>().LocationServicesSettings();
                }
                // Returns right after this dialog, so the app-settings dialog below is not shown
                // as well.
                return false;
            }

            if (await UserDialogs.Instance.ConfirmAsync($"Location services permission is {status.ToString().ToLower()}", $"Permission {status.ToString().ToLower()}", "To settings", "Cancel"))
            {
                DependencyService.Get<IApplicationLinks>().OpenAppSettings();
            }

            return false;
        }

        /// <summary>
        /// Same flow for storage, which ViewCachedImage, TakePhoto, AddPhoto and AddFile all
        /// require. A refusal offers the app's own settings page.
        /// </summary>
        public static async Task<bool> StoragePermission(bool DisplayOnEnabled = false)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (status == PermissionStatus.Granted)
            {
                if (DisplayOnEnabled)
                {
                    await UserDialogs.Instance.AlertAsync("Storage permission is granted", "Permission granted");
                }
                return true;
            }
            if (status == PermissionStatus.Unknown || (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.Android))
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    await UserDialogs.Instance.AlertAsync("App requires storage permissions", "Permission required");
                }
                status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }

            // Unlike camera and photos, no iOS restart note is added here.
            if (await UserDialogs.Instance.ConfirmAsync($"Storage permission is {status.ToString().ToLower()}", $"Permission {status.ToString().ToLower()}", "To settings", "Cancel"))
            {
                DependencyService.Get<IApplicationLinks>().OpenAppSettings();
            }

            return false;
        }
    }
}
