/*
 * Sets up the application object. It picks a real or mock session service, starts crash and
 * analytics reporting and push notifications, builds a master-detail main page, and covers it with
 * a modal login page whenever no user is signed in. A UserChangedMessage subscription keeps the
 * push and analytics user IDs in step with SessionManager.CurrentUser, and it returns to login on
 * sign-out. On start and resume the app reapplies the theme, runs a background version check that
 * may show an alert, starts outbox auto-sync and broadcasts the lifecycle step on the
 * "AppStateChange" channel. Notification taps and a pending OpenURL become navigation on the
 * detail NavigationPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;

using PelnoTra.Interfaces;
using PelnoTra.Managers;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using PelnoTra.Views;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json;
using PelnoTra.Enums;
using Xamarin.Auth;

namespace PelnoTra
{
    public partial class App : Application, ILoginManager
    {
        /// <summary>
        /// Read once in the constructor to choose which ISessionManager is registered, so it must
        /// be set before the App is constructed to have any effect.
        /// </summary>
        public static bool UseMockDataStore;

        /// <summary>
        /// Kept in step with MainPage by the MainPage setter below. It holds the root page when
        /// that page is a MasterDetailPage and is null otherwise.
        /// </summary>
        public static MasterDetailPage MasterDetailPage;
        /// <summary>
        /// URL waiting to be opened. A notification tap sets it when MainPage is null. The
        /// constructor or OnResume opens it on the detail NavigationPage once one exists, then
        /// clears it so it runs only once.
        /// </summary>
        private string OpenURL = "";
        /// <summary>
        /// Resolved from DependencyService on every read, so it always returns whichever session
        /// manager the constructor registered.
        /// </summary>
        public static ISessionManager SessionManager
        {
            get
            {
                return DependencyService.Get<ISessionManager>();
            }
        }

        /// <summary>
        /// Hides Application.MainPage so that every assignment made through App also updates the
        /// static MasterDetailPage field.
        /// </summary>
        public new Page MainPage
        {
            get
            {
                return base.MainPage;
            }
            set
            {
                if (value as MasterDetailPage != null)
                {
                    App.MasterDetailPage = (MasterDetailPage)value;
                }
                else
                {
                    App.MasterDetailPage = null;
                }
                base.MainPage = value;
            }
        }

        /// <summary>
        /// Picks the page the user is looking at, checked in this order: the top modal page, then
        /// the master pane if it is open, then the top of a detail NavigationPage, then the bare
        /// detail, and finally MainPage itself. For example, while a login page is pushed modally,
        /// the login page is returned whatever the master-detail state is.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                if (MainPage.Navigation.ModalStack.Count > 0)
                {
                    return MainPage.Navigation.ModalStack.Last();
                }
                else if (MainPage as MasterDetailPage != null)
                {
                    MasterDetailPage mdp = (MainPage as MasterDetailPage);
                    if (mdp.IsPresented)
                    {
                        return mdp.Master;
                    }
                    else if (mdp.Detail as NavigationPage != null)
                    {
                        return (mdp.Detail as NavigationPage).CurrentPage;
                    }
                    return mdp.Detail;
                }
                return MainPage;
            }
        }


        public App()
        {
            InitializeComponent();

            // Sets the global Json.NET defaults. Output is indented and object references are
            // written as $id/$ref, so shared or cyclic object graphs can round-trip.
            // CheckAdditionalContent is off, so content after the end of the JSON is not checked.
            JsonConvert.DefaultSettings = (() =>
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.Formatting = Newtonsoft.Json.Formatting.Indented;
                settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                settings.CheckAdditionalContent = false;
                return settings;
            });

            // Registration must come before the first read of SessionManager below, because that
            // property resolves whatever is registered.
            if (UseMockDataStore)
            {
                DependencyService.Register<MockSessionManager>();
            }
            else
            {
                DependencyService.Register<SessionManager>();
            }

            // Runs on every user change. A null CurrentUser means signed out: the login page is
            // shown on the main thread and the push and analytics user IDs are cleared. Otherwise
            // both IDs are set to the user's ID string.
            MessagingCenter.Subscribe<UserChangedMessage>(this, "UserChangedMessage", async obj =>
            {
                if (this == null)
                {
                    MessagingCenter.Unsubscribe<UserChangedMessage>(this, "UserChangedMessage");
                }
                else if (SessionManager.CurrentUser == null)
                {
                    MainThread.BeginInvokeOnMainThread(() => ShowLoginPage(false));

                    OneSignal.Current.RemoveExternalUserId();
                    AppCenter.SetUserId(null);
                }
                else
                {
                    OneSignal.Current.SetExternalUserId(SessionManager.CurrentUser.ID.ToString());
                    AppCenter.SetUserId(SessionManager.CurrentUser.ID.ToString());
                }
            });

            AppCenter.Start("android={android-app-secret};" +
                  "ios={ios-app-secret};",
                  typeof(Analytics), typeof(Crashes));

            SessionManager.SetAppName("com.BriveDex.PelnoTra");
            // On iOS the app ID is a store identifier; on other platforms it reuses the app name
            // set just above.
            if (Device.RuntimePlatform == Device.iOS)
            {
                SessionManager.SetAppID("{app-store-id}");
            }
            else
            {
                SessionManager.SetAppID(SessionManager.AppName);
            }

            SessionManager.SetHome("getCheckPageEntities.php");

            // Builds the main page and, if no user is signed in, covers it with the login page.
            SetMainPage();


            if (!String.IsNullOrWhiteSpace(OpenURL))
            {
                if (this.MainPage as MasterDetailPage != null)
                {
                    MasterDetailPage mdp = this.MainPage as MasterDetailPage;

                    if (mdp.Detail as NavigationPage != null)
                    {
                        NavigationPage np = mdp.Detail as NavigationPage;
                        DynamicListPageViewModel.NavigateTo(np.Navigation, new NavigationStateModel(), OpenURL);
                    }
                }
                OpenURL = null;
            }

            // Turns off location sharing for push. Notifications that arrive while the app is in
            // the foreground are still displayed, and the receive and open callbacks are wired
            // before EndInit.
            OneSignal.Current.SetLocationShared(false);
            OneSignal.Current.StartInit("{onesignal-app-id}")
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .HandleNotificationReceived(HandleNotificationReceived)
                .HandleNotificationOpened(HandleNotificationOpened)
                .EndInit();
        }

        /// <summary>
        /// Replaces MainPage with a new master-detail page whose detail comes from the view model's
        /// GetHome. It starts a fire-and-forget refresh of the master view model, then queues a
        /// refresh for each page on the detail stack whose BindingContext is an IRefreshService.
        /// When WaitForRefresh is false, the returned task is already complete and those refreshes
        /// keep running on their own.
        /// </summary>
        public Task ShowMainPage(bool WaitForRefresh = true)
        {
            List<Task> taskList = new List<Task>();

            PelnoTraMasterDetailPage qcpage = new PelnoTraMasterDetailPage();
            PelnoTraMasterDetailPageViewModel masterDetailPageViewModel = new PelnoTraMasterDetailPageViewModel(qcpage.Navigation);

            // The view model is only assigned when the page has not already set its own binding
            // context.
            if (qcpage.BindingContext == null)
            {
                qcpage.BindingContext = masterDetailPageViewModel;
            }

            qcpage.Detail = masterDetailPageViewModel.GetHome();

            MainPage = qcpage;

            Task.Run(async () => await masterDetailPageViewModel.RefreshDelayAsync());

            // There is a chance that the home page is not a NavigationPage, which is why we are doing the check
            if (qcpage.Detail as NavigationPage != null)
            {
                NavigationPage np = qcpage.Detail as NavigationPage;
                if (np?.Navigation?.NavigationStack != null)
                {
                    foreach (var p in np.Navigation.NavigationStack)
                    {
                        var refreshable = p?.BindingContext as IRefreshService;
                        if (refreshable != null)
                        {
                            taskList.Add(Task.Run(async () =>
                            {
                                // A page is cleared instead of refreshed when no user is signed in
                                // or the stored password is empty, so no data is fetched without
                                // credentials.
                                bool skipRefresh = (App.SessionManager.CurrentUser == null || string.IsNullOrEmpty(await App.SessionManager.GetPassword()));

                                if (skipRefresh)
                                {
                                    refreshable.ClearValue();
                                    return;
                                }

                                await refreshable.RefreshDelayAsync();
                            }));
                        }
                    }
                }
            }

            if (WaitForRefresh)
            {
                return Task.WhenAll(taskList);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// ShowMainPage is not awaited here, so the refreshes it starts may still be running when
        /// the login check below happens.
        /// </summary>
        public void SetMainPage()
        {
            ShowMainPage(true);

            if (SessionManager.CurrentUser == null)
            {
                ShowLoginPage(false);
            }
        }

        /// <summary>
        /// The theme, version check and auto-sync are started here and again in OnResume. The
        /// "AppStateChange" message lets subscribers react to each lifecycle step.
        /// </summary>
        protected override async void OnStart()
        {
            // Handle when your app starts
            base.OnStart();

            AppTheme theme = AppInfo.RequestedTheme;
            SetTheme(theme);

            if (MainPage != null)
            {
                StartCheckVersionLoop(MainPage);
            }

            StartBackgroundAutoSync();

            MessagingCenter.Send<string>(AppStateChangeHelper.GetString(AppStateChange.OnStart), "AppStateChange");
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            base.OnSleep();
            // Subscribers on the "AppStateChange" channel receive the string form of the lifecycle
            // step.
            MessagingCenter.Send<string>(AppStateChangeHelper.GetString(AppStateChange.OnSleep), "AppStateChange");
        }

        /// <summary>
        /// Steps run in this order: theme, then any pending notification URL (awaited before
        /// anything else), a new version check, the login page if no user is signed in (animated
        /// this time), and finally auto-sync and the OnResume broadcast.
        /// </summary>
        protected override async void OnResume()
        {
            // Handle when your app resumes
            base.OnResume();

            AppTheme theme = AppInfo.RequestedTheme;
            SetTheme(theme);

            if (!String.IsNullOrWhiteSpace(OpenURL))
            {
                if (this.MainPage as MasterDetailPage != null)
                {
                    MasterDetailPage mdp = this.MainPage as MasterDetailPage;

                    if (mdp.Detail as NavigationPage != null)
                    {
                        NavigationPage np = mdp.Detail as NavigationPage;
                        await DynamicListPageViewModel.NavigateTo(np.Navigation, new NavigationStateModel(), OpenURL);
                    }
                }
                OpenURL = null;
            }

            if (this.MainPage != null)
            {
                StartCheckVersionLoop(this.MainPage);
            }

            if (SessionManager.CurrentUser == null)
            {
                await this.ShowLoginPage(true);
            }

            StartBackgroundAutoSync();

            MessagingCenter.Send<string>(AppStateChangeHelper.GetString(AppStateChange.OnResume), "AppStateChange");
        }

        /// <summary>
        /// Clears the resource dictionary and installs a new LightTheme, whatever theme is passed
        /// in.
        /// </summary>
        private void SetTheme(AppTheme theme)
        {
            Application.Current.Resources.Clear();

            Application.Current.Resources = new PelnoTra.Styles.LightTheme();
        }
        /// <summary>
        /// Starts outbox auto-sync, then one minute later runs a single outbox sync if one is still
        /// required. Any exception in that delayed run is swallowed so it cannot reach the app.
        /// </summary>
        private void StartBackgroundAutoSync()
        {
            Managers.OutboxManager.StartAutoSync();

            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(60000);
                    if (Managers.OutboxManager.OutboxSyncRequired())
                    {
                        await Managers.OutboxManager.RunOutboxSync();
                    }
                }
                catch { }
            });
        }


        /// <summary>
        /// Returns immediately; the loop runs on a background task. It repeats until CheckVersion
        /// gets an answer, whatever that answer is. attemptCount counts every call, and once it
        /// has reached 3, the next exception ends the loop (the fourth call or later).
        /// </summary>
        public static void StartCheckVersionLoop(Page page, bool allowOutput = true, bool forceOutput = false)
        {
            // Start a task for looping on checking version
            Task.Run(async () =>
            {
                int attemptCount = 0;
                bool received = false;

                // There is no delay between attempts, so retries follow each other as fast as
                // CheckVersion fails.
                do
                {
                    try
                    {
                        await App.CheckVersion(page, allowOutput, forceOutput);
                        received = true;
                    }
                    catch (Exception)
                    {
                        if (attemptCount >= 3)
                        {
                            received = true;
                        }
                        else
                        {
                            received = false;
                        }
                    }

                    attemptCount++;
                }
                while (!received);
            });
        }

        /// <summary>
        /// Builds a System.Version from the display version string. On iOS the build string is
        /// appended as an extra component, so version "1.2" with build "5" gives 1.2.5. Version's
        /// constructor throws on text it cannot parse, and the check-version loop counts that as a
        /// failed attempt.
        /// </summary>
        public static Version GetVersion()
        {
            string tempVersion = AppInfo.VersionString;

            if (Device.RuntimePlatform == Device.iOS)
            {
                tempVersion += "." + AppInfo.BuildString;
            }

            return new Version(tempVersion);
        }

        /// <summary>
        /// Asks the session manager for the server's verdict on this version. Returns false only
        /// when the verdict ID is 2; a missing verdict, or one carrying an error, returns true
        /// without any dialog.
        /// </summary>
        public static async Task<bool> CheckVersion(Page page, bool allowOutput = true, bool forceOutput = false)
        {
            Version curVersion = App.GetVersion();

            UniversalModel outObj = await App.SessionManager.GetAppVersion(SessionManager.AppName, curVersion);

            AppVersion version_obj = outObj.AppVersion;

            if (version_obj == null)
            {
                return true;
            }

            if (version_obj.Error != null)
            {
                return true;
            }

            // The ID picks the alert text. IDs 1 and 2 get a store-specific update message, and 2
            // adds a warning that the version is unsupported. ID 0, any other ID, or no ID leave
            // the message empty.
            if (version_obj.ID != null)
            {
                switch ((long)version_obj.ID)
                {
                    case 0:
                        version_obj.Message = "";
                        break;
                    case 1:
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            version_obj.Message = "Visit the App Store to get the latest update.";
                        }
                        else
                        {
                            version_obj.Message = "Visit the PlayStore to download the latest update.";
                        }
                        break;
                    case 2:
                        version_obj.Message = "";
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            version_obj.Message = "Visit the App Store to get the latest update. This app is behind the currently supported version and undefined behaviour may occur.";
                        }
                        else
                        {
                            version_obj.Message = "Visit the PlayStore to get the latest update. This app is behind the currently supported version and undefined behaviour may occur.";
                        }
                        break;
                    default:
                        version_obj.Message = "";
                        break;
                }
            }
            else
            {
                version_obj.Message = "";
            }

            // ID 0 alerts only when allowOutput and forceOutput are both true; IDs 1 and 2 alert
            // when either one is true. Other IDs show nothing. The server's Description is used as
            // the alert title.
            if (version_obj.ID != null)
            {
                switch ((long)version_obj.ID)
                {
                    case 0:
                        if (allowOutput && forceOutput)
                        {
                            await UserDialogs.Instance.AlertAsync(version_obj.Message, version_obj.Description);
                        }
                        break;
                    case 1:
                    case 2:
                        if (allowOutput || forceOutput)
                        {
                            await UserDialogs.Instance.AlertAsync(version_obj.Message, version_obj.Description);
                        }
                        break;
                }
            }

            // ID 2 is the only case that returns false.
            if (version_obj.ID != null)
            {
                switch ((long)version_obj.ID)
                {
                    case 2:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false without pushing anything when a LoginPage is already the root or the top
        /// modal page, so repeated sign-out messages do not stack login pages. Otherwise it pushes
        /// a new modal LoginPage bound to a view model that receives this App as its ILoginManager,
        /// and returns true.
        /// </summary>
        public async Task<bool> ShowLoginPage(bool animate = true)
        {
            if (MainPage != null)
            {
                if (MainPage.GetType() == typeof(LoginPage))
                {
                    return false;
                }
                else if (MainPage.Navigation.ModalStack.LastOrDefault()?.GetType() == typeof(LoginPage))
                {
                    return false;
                }
            }

            LoginPage page = new LoginPage();
            LoginPageViewModel loginPageViewModel = new LoginPageViewModel(page.Navigation, this);

            page.BindingContext = loginPageViewModel;
            await MainPage.Navigation.PushModalAsync(page, animate);
            return true;
        }

        /// <summary>
        /// Does nothing; how notifications are shown in the foreground is set by InFocusDisplaying
        /// in the constructor.
        /// </summary>
        static void HandleNotificationReceived(OSNotification notification)
        {

        }

        /// <summary>
        /// Resolves a tapped notification to a URL. The button's actionID, or
        /// additionalData["defaultAction"] when there is no button, is used as a key into
        /// additionalData, and that key's value is the URL. For example, no button with
        /// additionalData {defaultAction: "open", open: "x.php"} navigates to x.php. Without
        /// additionalData nothing happens.
        /// </summary>
        private async void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            // Get additionalData
            Dictionary<string, object> additionalData = result.notification.payload.additionalData;
            object actionValue;

            // Get the actionID return from OneSignal's notification structure.
            string actionID = result.action.actionID;

            if (additionalData == null)
            {
                return;
            }

            if (actionID == null && additionalData.TryGetValue("defaultAction", out actionValue))
            {
                actionID = actionValue?.ToString();
            }

            // Determine if actionID exists within additionalData
            if (actionID != null && additionalData.TryGetValue(actionID, out actionValue))
            {
                string URL = actionValue?.ToString();

                if (URL != null)
                {
                    // With no MainPage yet, the URL is kept in OpenURL for the constructor or
                    // OnResume to open later.
                    if (this.MainPage != null)
                    {
                        MasterDetailPage mdp = this.MainPage as MasterDetailPage;

                        if (mdp?.Detail as NavigationPage != null)
                        {
                            NavigationPage np = mdp.Detail as NavigationPage;
                            await DynamicListPageViewModel.NavigateTo(np.Navigation, new NavigationStateModel(), URL);
                        }
                        else
                        {
                            // When the root has no detail NavigationPage, the main page is rebuilt
                            // and the URL is tried once on the new detail stack.
                            SetMainPage();
                            if (this.MainPage as MasterDetailPage != null)
                            {
                                MasterDetailPage mdpNew = this.MainPage as MasterDetailPage;

                                if (mdpNew.Detail as NavigationPage != null)
                                {
                                    NavigationPage np = mdpNew.Detail as NavigationPage;
                                    await DynamicListPageViewModel.NavigateTo(np.Navigation, new NavigationStateModel(), URL);
                                }
                            }
                        }
                    }
                    else
                    {
                        OpenURL = URL;
                    }
                }
            }
        }
    }
}
