/*
 * Backs a settings screen where two toggles read and write straight through to Helpers.Settings.
 * Read-only properties report the app version, the camera, photos, storage and location permission
 * status as text plus a matching color, and the state of a background cache sync run by the
 * session manager. None of these derived values is stored: each getter recomputes on every read,
 * so Refresh raises change notifications to make bindings query them again. Refresh runs after
 * each permission request command and on an OnResume app-state message, while a
 * RecursiveRequestsChanged message re-raises only the three sync properties on the main thread.
 * Every command's can-execute depends on IsActive, which UpdateCanExecute re-evaluates.
 */
using Acr.UserDialogs;
using Plugin.Permissions;
using System;
using Xamarin.Forms;
using PelnoTra.Enums;
using PelnoTra.Converters;
using Xamarin.Essentials;
using System.Resources;
using System.Linq;
using PelnoTra.CustomViews;
using System.Text;
using PelnoTra.Views;
using System.Web;
using Microsoft.AppCenter.Analytics;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using PelnoTra.Interfaces;
using PelnoTra.Helpers;
using PelnoTra.Models;

namespace PelnoTra.ViewModels
{
    public class SettingsPageViewModel : QuipContentPageViewModel
    {
        string _title = "Settings";

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// There is no backing field here because the value lives in Helpers.Settings, so the
        /// setter raises the notification itself instead of going through SetProperty.
        /// </summary>
        public bool SavePhotosToAlbum
		{
			get { return Helpers.Settings.SavePhotosToAlbum; }
			set 
			{ 
				Helpers.Settings.SavePhotosToAlbum = value;
				OnPropertyChanged("SavePhotosToAlbum");
			}
		}

        public bool CacheDownloadOverCellular
        {
            get { return Helpers.Settings.CacheDownloadOverCellular; }
            set
            {
                Helpers.Settings.CacheDownloadOverCellular = value;
                OnPropertyChanged("CacheDownloadOverCellular");
            }
        }

        public string AppVersion
        {
            get
            {
                // A null version shows as an empty string instead of failing on ToString.
                Version currentVersion = App.GetVersion();
                if (currentVersion != null)
                {
                    return currentVersion.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public string CanUseCamera
        {
            get
            {
                // The text is the enum member's name, for example Granted or Denied. It is
                // recomputed on each read by waiting synchronously on the async status check.
                return CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>().Result.ToString();
            }
        }

        public Color CanUseCameraColor
        {
            get
            {
                PermissionStatus status = CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>().Result;
                // Granted maps to the app resource PositiveGreen, Disabled to orange, and every
                // other status to the resource NegativeRed. If the chosen resource key is missing
                // from the application resources, the switch breaks out and gray is returned.
                switch (status)
                {
                    case PermissionStatus.Granted:
                        if (Application.Current.Resources.TryGetValue("PositiveGreen", out object valueA))
                        { return (Color)valueA; }
                        break;
                    case PermissionStatus.Disabled:
                        return Color.Orange;
                    default:
                        if (Application.Current.Resources.TryGetValue("NegativeRed", out object valueB))
                        { return (Color)valueB; }
                        break;
                }

                return Color.Gray;
            }
        }

        public string CanUsePhotos
        {
            get
            {
                return CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>().Result.ToString();
            }
        }

        /// <summary>
        /// Uses the same status-to-color mapping as CanUseCameraColor, applied to the photos
        /// permission.
        /// </summary>
        public Color CanUsePhotosColor
        {
            get
            {
                PermissionStatus status = CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>().Result;
                switch (status)
                {
                    case PermissionStatus.Granted:
                        if (Application.Current.Resources.TryGetValue("PositiveGreen", out object valueA))
                        { return (Color)valueA; }
                        break;
                    case PermissionStatus.Disabled:
                        return Color.Orange;
                    default:
                        if (Application.Current.Resources.TryGetValue("NegativeRed", out object valueB))
                        { return (Color)valueB; }
                        break;
                }

                return Color.Gray;
            }
        }

        public string CanUseStorage
        {
            get
            {
                return CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>().Result.ToString();
            }
        }

        /// <summary>
        /// Uses the same status-to-color mapping as CanUseCameraColor, applied to the storage
        /// permission.
        /// </summary>
        public Color CanUseStorageColor
        {
            get
            {
                PermissionStatus status = CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>().Result;
                switch (status)
                {
                    case PermissionStatus.Granted:
                        if (Application.Current.Resources.TryGetValue("PositiveGreen", out object valueA))
                        { return (Color)valueA; }
                        break;
                    case PermissionStatus.Disabled:
                        return Color.Orange;
                    default:
                        if (Application.Current.Resources.TryGetValue("NegativeRed", out object valueB))
                        { return (Color)valueB; }
                        break;
                }

                return Color.Gray;
            }
        }

        public string CanUseLocationServices
        {
            get
            {
                // If the first check is not Disabled, the status is queried a second time and that
                // later result is shown.
                PermissionStatus status = CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>().Result;
                if (status != PermissionStatus.Disabled) { status = CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>().Result; }
                return status.ToString();
            }
        }

        public Color CanUseLocationServicesColor
        {
            get
            {
                // Performs the same two-step check as CanUseLocationServices, so the color and the
                // text are derived from the status in the same way.
                PermissionStatus status = CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>().Result;
                if (status != PermissionStatus.Disabled) { status = CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>().Result; }

                switch (status)
                {
                    case PermissionStatus.Granted:
                        if (Application.Current.Resources.TryGetValue("PositiveGreen", out object valueA))
                        { return (Color)valueA; }
                        break;
                    case PermissionStatus.Disabled:
                        return Color.Orange;
                    default:
                        if (Application.Current.Resources.TryGetValue("NegativeRed", out object valueB))
                        { return (Color)valueB; }
                        break;
                }

                return Color.Gray;
            }
        }

        /// <summary>
        /// Because the getters cache nothing, raising PropertyChanged for each computed property is
        /// how the view picks up new permission, version and sync values. The names are plain
        /// strings, so they must match the property names exactly or the binding silently stays
        /// stale.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("AppVersion");
            OnPropertyChanged("CanUseCamera");
            OnPropertyChanged("CanUsePhotos");
            OnPropertyChanged("CanUseStorage");
            OnPropertyChanged("CanUseLocationServices");
            OnPropertyChanged("CanUseCameraColor");
            OnPropertyChanged("CanUsePhotosColor");
            OnPropertyChanged("CanUseStorageColor");
            OnPropertyChanged("CanUseLocationServicesColor");
            OnPropertyChanged("ForceRefreshTriggerText");
            OnPropertyChanged("ForceRefreshStatusText");
            OnPropertyChanged("ForceRefreshRunning");
        }

        /// <summary>
        /// On iOS the label gets two spaces of padding on each side, and on other platforms it is
        /// plain. When App.SessionManager is not a Managers.SessionManager, including when it is
        /// null, the pattern match fails and the label is Disabled.
        /// </summary>
        public string ForceRefreshTriggerText
        {
            get
            {
                if (App.SessionManager is Managers.SessionManager sessionManager)
                {
                    if (sessionManager.RecursiveTaskRunning)
                    {
                        return (Device.RuntimePlatform == "iOS") ? "  Stop sync  " : "Stop sync";
                    }
                    else
                    {
                        return (Device.RuntimePlatform == "iOS") ? "  Start sync  " : "Start sync";
                    }
                }
                return "Disabled";
            }
        }

        /// <summary>
        /// Mirrors the session manager's running flag and reports false when no
        /// Managers.SessionManager is available.
        /// </summary>
        public bool ForceRefreshRunning
        {
            get
            {
                if (App.SessionManager is Managers.SessionManager sessionManager)
                {
                    return sessionManager.RecursiveTaskRunning;
                }
                return false;
            }
        }

        public string ForceRefreshStatusText
        {
            get
            {
                if (App.SessionManager is Managers.SessionManager sessionManager)
                {
                    // Placeholders 0 to 3 are filled in order with the status, the last start
                    // time, the elapsed time and the item count.
                    string str = "Status: {0}\nLast run: {1}\nTime taken: {2}\nItems downloaded: {3}";
                    // A stored status left at Running while the session manager reports no task
                    // running is corrected to Stopped and written back to settings, so reading
                    // this getter can change persisted state.
                    if (Helpers.Settings.CacheUpdateTaskStatus == "Running" && !sessionManager.RecursiveTaskRunning) { Helpers.Settings.CacheUpdateTaskStatus = "Stopped"; }
                    string status = Helpers.Settings.CacheUpdateTaskStatus;

                    DateTime start = Helpers.Settings.CacheUpdateTaskLastStarted;
                    string lastStart;
                    // Both DateTime.MinValue and DateTime.MaxValue are treated as meaning the task
                    // never started.
                    if (start.Equals(DateTime.MaxValue) || start.Equals(DateTime.MinValue)) 
                    { 
                        lastStart = "Never";
                    }
                    else 
                    {
                        // The stored start is converted to local time and then formatted with the
                        // current culture.
                        lastStart = Helpers.Settings.CacheUpdateTaskLastStarted.ToLocalTime().ToString();
                    }

                    // The duration defaults to zero and becomes Finished minus Started only when
                    // Finished is later. For example, a start at 10:00 and a finish at 10:05 gives
                    // five minutes, while a finish earlier than the start leaves zero.
                    TimeSpan diff = new TimeSpan();
                    if (Helpers.Settings.CacheUpdateTaskLastFinished > Helpers.Settings.CacheUpdateTaskLastStarted)
                    {
                        diff = Helpers.Settings.CacheUpdateTaskLastFinished - Helpers.Settings.CacheUpdateTaskLastStarted;
                    }
                    // While a run is in progress, the elapsed time is measured from its start to
                    // now and replaces the finished-based value. The stored DateTime converts
                    // implicitly to DateTimeOffset for the subtraction.
                    if (sessionManager.RecursiveTaskRunning)
                    {
                        diff = DateTimeOffset.Now - Helpers.Settings.CacheUpdateTaskLastStarted;
                    }
                    Converters.TimeSpanToStringConverter timeSpanConverter = new Converters.TimeSpanToStringConverter();
                    string time = timeSpanConverter.TimeSpanToString(diff);
                    string count = Helpers.Settings.CacheUpdateItemsDownloaded.ToString();
                    return string.Format(str, status, lastStart, time, count);

                }
                return "Disabled";
            }
        }

        public Command RequestCameraCommand { get; private set; }
        public Command RequestPhotosCommand { get; private set; }
        public Command RequestStorageCommand { get; private set; }
        public Command RequestLocationCommand { get; private set; }
        public Command CheckVersionCommand { get; private set; }
        public Command ForceRefreshCommand { get; private set; }
        public Command OpenSourceLicensesCommand { get; private set; }

        /// <summary>
        /// Every command's can-execute predicate reads IsActive, so each new command must also be
        /// added to UpdateCanExecute, or its button will not re-evaluate.
        /// </summary>
        public SettingsPageViewModel(INavigation navigationService) : base(navigationService)
        {
            RequestCameraCommand = new Command(RequestCamera, () => IsActive);
            RequestPhotosCommand = new Command(RequestPhotos, () => IsActive);
            RequestStorageCommand = new Command(RequestStorage, () => IsActive);
            RequestLocationCommand = new Command(RequestLocation, () => IsActive);
            CheckVersionCommand = new Command(CheckVersion, () => IsActive);
            ForceRefreshCommand = new Command(ForceRefresh, () => IsActive);
            OpenSourceLicensesCommand = new Command(OpenOpenSourceLicenses, () => IsActive);

            // Subscriptions are keyed on this instance. When the main page reports that this view
            // model is no longer loaded, the handler unsubscribes itself and ignores the message,
            // so a discarded settings page drops out on the next message it receives.
            MessagingCenter.Subscribe<string>(this, "AppStateChange", (state) =>
            {
                if (Application.Current?.MainPage is MainMasterDetailPage mainPage)
                {
                    if (!mainPage.PageViewModelLoaded(this))
                    {
                        MessagingCenter.Unsubscribe<string>(this, "AppStateChange");
                        return;
                    }

                    // Only the OnResume state triggers a refresh, which re-reads permissions that
                    // can be changed in system settings while the app is in the background.
                    if (state == AppStateChangeHelper.GetString(AppStateChange.OnResume))
                    {
                        Refresh();
                    }
                }
            });

            MessagingCenter.Subscribe<Managers.SessionManager>(this, "RecursiveRequestsChanged", (sender) =>
            {
                if (!(((MainMasterDetailPage)Application.Current.MainPage).PageViewModelLoaded(this)))
                {
                    MessagingCenter.Unsubscribe<Managers.SessionManager>(this, "RecursiveRequestsChanged");
                    return;
                }

                // The notifications are raised via the main thread whichever thread published the
                // message, and only the three sync-related properties are re-raised.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged("ForceRefreshTriggerText");
                    OnPropertyChanged("ForceRefreshStatusText");
                    OnPropertyChanged("ForceRefreshRunning");
                });
            });
        }

        /// <summary>
        /// Adds this page's seven commands to the base re-evaluation.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            RequestCameraCommand.ChangeCanExecute();
            RequestPhotosCommand.ChangeCanExecute();
            RequestStorageCommand.ChangeCanExecute();
            RequestLocationCommand.ChangeCanExecute();
            CheckVersionCommand.ChangeCanExecute();
            ForceRefreshCommand.ChangeCanExecute();
            OpenSourceLicensesCommand.ChangeCanExecute();
        }

        async void OpenOpenSourceLicenses()
        {
            // The page push is awaited inside the IsActionHandler scope, so the scope is disposed
            // only after navigation completes.
            using (new IsActionHandler(this, true)) 
            {
                LicensesPage licensesPage = new LicensesPage() { BindingContext = new LicensesPageViewModel(Navigation) };
                await Navigation.PushAsync(licensesPage);
            }
        }

        /// <summary>
        /// Toggles the sync. If a sync is running, the session manager is asked to stop with a
        /// reason string. Otherwise a run starting from HomeFull begins only when internet access
        /// is available and either a WiFi profile is present or cellular download is allowed; when
        /// neither holds, an alert names the condition that failed.
        /// </summary>
        async void ForceRefresh()
        {
            using (new IsActionHandler(this, true))
            {
                if (App.SessionManager is Managers.SessionManager sessionManager)
                {
                    if (sessionManager.RecursiveTaskRunning)
                    {
                        //start cancelling the task...
                        sessionManager.StopRecursiveRequests("Stopped by user");
                    }
                    else
                    {
                        var accessType = Connectivity.NetworkAccess;

					    // Any access level other than Internet, such as Local or
					    // ConstrainedInternet, falls through to the no-network alert.
					    if (accessType == NetworkAccess.Internet) 
                        {
                            var profiles = Connectivity.ConnectionProfiles;
						    // WiFi anywhere in the profile list is enough. For example, profiles
						    // {Cellular, WiFi} start the sync without consulting the cellular
						    // setting.
						    if (profiles.Contains(ConnectionProfile.WiFi)) 
                            {
                                sessionManager.StartRecursiveRequests(sessionManager.HomeFull);
                            } 
						    else 
                            {
							    if (Helpers.Settings.CacheDownloadOverCellular) 
                                {
                                    sessionManager.StartRecursiveRequests(sessionManager.HomeFull);
                                }
							    else
							    {
                                    await UserDialogs.Instance.AlertAsync("Connect to WiFi or allow download over cellular", "WiFi connection not found", "OK");
							    }
						    }
                        }
					    else 
                        {
                            await UserDialogs.Instance.AlertAsync("Connect to a network to download", "Network connection not found", "OK");
					    }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh runs only after the request's task completes, so the status text and color
        /// reflect the user's answer. The requests for photos, location and storage follow the same
        /// pattern.
        /// </summary>
        async void RequestCamera()
        {
            using (new IsActionHandler(this, true))
            {
                await Helpers.PermissionRequests.CameraPermission(true);
                Refresh();

            }
        }

        async void RequestPhotos()
        {
            using (new IsActionHandler(this, true))
            {
                await Helpers.PermissionRequests.PhotosPermission(true);
                Refresh();
            }
        }

        protected async void RequestLocation()
        {
            using (new IsActionHandler(this, true))
            {
                await Helpers.PermissionRequests.LocationPermission(true);
                Refresh();
            }
        }

        protected async void RequestStorage()
        {
            using (new IsActionHandler(this, true))
            {
                await Helpers.PermissionRequests.StoragePermission(true);
                Refresh();
            }
        }

        /// <summary>
        /// Runs App.CheckVersion against the current main page, passing true for both flags, inside
        /// the same action scope as the other commands.
        /// </summary>
        protected async void CheckVersion()
        {
            using (new IsActionHandler(this, true))
            {
                await App.CheckVersion(Application.Current.MainPage, true, true);
            }
        }
    }
}
