/*
 * Base view model for the master-detail shell: it builds navigation commands that swap the detail
 * page, tracks which customer is selected for the signed-in user, and supplies the menu header
 * text and menu icon. Every page swap goes through NavigateTo, which hands the page to the current
 * MainMasterDetailPage. The selected customer lives in UserCustomer and is set by messages or by
 * the refresher, which loads all user customers and selects one only when exactly one exists.
 * OnPropertyChanged chains notifications so the header text and NavigationRefresh follow
 * User_UserCustomer. Subclasses supply GetHome and may override NavigationRefresh.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using PelnoTra.Models;
using PelnoTra.Interfaces;
using Acr.UserDialogs;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Views;

namespace PelnoTra.ViewModels
{
    public abstract class MainMasterDetailPageViewModel : RefreshContentPageViewModel
    {
        public static ICommand HomePage;
        // Navigation commands
        ICommand _homeNavCmd;
        /// <summary>
        /// Backing fields for the navigation commands; each stays null until its property is first
        /// read, and later reads return that same Command.
        /// </summary>
        ICommand _manageNavCmd;
        ICommand _changePasswordNavCmd;
        ICommand _outboxNavCmd;
        ICommand _settingsNavCmd;
        ICommand _contactUsCmd;
        /// <summary>
        /// Supplies the page that homeNavCmd puts in the detail area; it is called each time the
        /// command runs.
        /// </summary>
        public abstract Page GetHome();
        public ICommand homeNavCmd
        {
            get
            {
                if (_homeNavCmd == null)
                {
                    // The command awaits NavigateTo inside Task.Run, so GetHome and the detail
                    // swap are started from a thread-pool thread.
                    _homeNavCmd = new Command(async () =>
                    {
                        await Task.Run(async () =>
                        {
                            await NavigateTo(GetHome());
                        });
                    });
                }
                return _homeNavCmd;
            }
        }

        public ICommand manageNavCmd
        {
            get
            {
                if (_manageNavCmd == null)
                {
                    _manageNavCmd = new Command(async () =>
                    {
                        await Task.Run(async () =>
                        {
                            var page = new ManageCustomersPage();
                            var navigationPage = new NavigationPage(page);
                            // The page's view model gets the new NavigationPage's Navigation, so
                            // pages it pushes stay inside the wrapper placed in the detail area;
                            // the outbox and settings commands follow the same pattern.
                            page.BindingContext = new ManageCustomersPageViewModel(navigationPage.Navigation);
                            await NavigateTo(navigationPage);
                        });
                    });
                }
                return _manageNavCmd;
            }
        }

        public ICommand changePasswordNavCmd
        {
            get
            {
                if (_changePasswordNavCmd == null)
                {
                    _changePasswordNavCmd = new Command(async () =>
                    {
                        await Task.Run(async () =>
                        {
                            var page = new ChangePasswordPage();
                            var navigationPage = new NavigationPage(page);
                            page.BindingContext = new ChangePasswordPageViewModel(navigationPage.Navigation);
                            await NavigateTo(navigationPage);
                        });
                    });
                }
                return _changePasswordNavCmd;
            }
        }

        public ICommand outboxNavCmd
        {
            get
            {
                if (_outboxNavCmd == null)
                {
                    _outboxNavCmd = new Command(async () =>
                    {
                        await Task.Run(async () =>
                        {
                            var page = new OutboxPage();
                            var navigationPage = new NavigationPage(page);
                            page.BindingContext = new OutboxPageViewModel(navigationPage.Navigation);
                            await NavigateTo(navigationPage);
                        });
                    });
                }
                return _outboxNavCmd;
            }
        }

        public ICommand settingsNavCmd
        {
            get
            {
                if (_settingsNavCmd == null)
                {
                    _settingsNavCmd = new Command(async () =>
                    {
                        await Task.Run(async () =>
                        {
                            var page = new SettingsPage();
                            var navigationPage = new NavigationPage(page);
                            page.BindingContext = new SettingsPageViewModel(navigationPage.Navigation);
                            await NavigateTo(navigationPage);
                        });
                    });
                }
                return _settingsNavCmd;
            }
        }

        public ICommand contactUsCmd
        {
            get
            {
                if (_contactUsCmd == null)
                {
                    _contactUsCmd = new Command(async () =>
                    {
                        try
                        {
                            // Opens the platform mail composer with a fixed subject and recipient;
                            // FeatureNotSupportedException gets its own alert and any other
                            // exception gets a generic one, so no exception leaves the command.
                            await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage
                            {
                                Subject = "PelnoTra customer enquiry",
                                To = new List<string>() { "enquiries@support-desk.example" }
                            });
                        }
                        catch (FeatureNotSupportedException)
                        {
                            await UserDialogs.Instance.AlertAsync("Email is not supported on this device.", "Not supported");
                        }
                        catch (Exception)
                        {
                            await UserDialogs.Instance.AlertAsync("An unknown error occured opening mail template.", "Error");
                        }
                    });
                }
                return _contactUsCmd;
            }
        }

        public async Task<bool> NavigateTo(Page page)
        {
            // When the main page is not a MainMasterDetailPage, nothing is shown; true is returned
            // in every case, so callers cannot tell whether the detail changed.
            var master = Application.Current.MainPage as MainMasterDetailPage;
            if (master != null)
                await master.SetDetail(page);
            return true;
        }

        public User User
        {
            get
            {
                // Read from the session manager on every access rather than stored, so it follows
                // the session's current user.
                return App.SessionManager.CurrentUser;
            }
        }

        private UserCustomer _userCustomer;
        public UserCustomer UserCustomer
        {
            get
            {
                return _userCustomer;
            }
            set
            {
                SetProperty(ref _userCustomer, value);
            }
        }

        /// <summary>
        /// Returns the selected customer when its userID matches the current user's ID, otherwise
        /// the user; UserCustomer is returned as a User here. A customer belonging to a different
        /// user is cleared inside this getter, which itself raises UserCustomer and
        /// User_UserCustomer change notifications.
        /// </summary>
        public User User_UserCustomer
        {
            get
            {
                if (UserCustomer != null && UserCustomer?.userID != User?.ID)
                    UserCustomer = null;
                if (UserCustomer != null)
                    return UserCustomer;
                return User;
            }
        }

        /// <summary>
        /// Every notification other than IsOffline also raises IsOffline, so the offline flag is
        /// re-read on any change; the name check stops that from recursing forever. UserCustomer
        /// raises User_UserCustomer, which in turn raises the three header texts and calls
        /// NavigationRefresh.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != "IsOffline")
                OnPropertyChanged("IsOffline");
            if (propertyName == "UserCustomer")
                OnPropertyChanged("User_UserCustomer");
            if (propertyName == "User_UserCustomer")
            {
                OnPropertyChanged("UserNameText");
                OnPropertyChanged("CustomerText");
                OnPropertyChanged("DaysAgoText");
                NavigationRefresh();
            }
        }

        private ObservableCollection<NavigationCellViewModel> _navigationOptions;
        public ObservableCollection<NavigationCellViewModel> NavigationOptions
        {
            get { return _navigationOptions; }
            set { SetProperty(ref _navigationOptions, value); }
        }

        public bool IsOffline
        {
            get
            {
                // True for any access level other than full Internet, including constrained or
                // local-only access.
                return !(Connectivity.NetworkAccess == NetworkAccess.Internet);
            }
        }

        public string UserNameText
        {
            get
            {
                return "Name: " + App.SessionManager.CurrentUser?.Name;
            }
        }

        public string CustomerText
        {
            get
            {
                // With genus "Client" and customer "North Depot" this gives "Client: North Depot";
                // with no selection it gives "Client: None".
                if (UserCustomer != null)
                    return App.SessionManager.CurrentUser?.CustomerGenus + ": " + UserCustomer?.CustomerName;
                return App.SessionManager.CurrentUser?.CustomerGenus + ": None";
            }
        }

        public string DaysAgoText
        {
            get
            {
                return "Last signed in " + App.SessionManager.CurrentUser?.DaysAgo;
            }
        }

        public string ManageCustomersText
        {
            get
            {
                // The plural genus is lowercased, so "Clients" gives "Manage clients"; with no
                // current user the result is "Manage ".
                return "Manage " + (App.SessionManager.CurrentUser?.CustomerGenusPlural)?.ToLower();
            }
        }

        private Command<ICommand> _navigateCommand;
        /// <summary>
        /// Takes another ICommand as its parameter and runs it through Navigate; it can execute
        /// only while IsActive.
        /// </summary>
        public Command<ICommand> ExecuteNavigateCommand
        {
            get { return _navigateCommand; }
            set
            {
                SetProperty(ref _navigateCommand, value);
            }
        }

        private bool _iconEnabled = true;

        public Command LogoutCommand { get; set; }
        private readonly string UserCustomersKey = "UserCustomersKey";
        /// <summary>
        /// SetupRefresh runs first so FullRefresh exists before any message can trigger a refresh;
        /// NavigationRefresh runs last, after the commands and subscriptions are in place.
        /// </summary>
        public MainMasterDetailPageViewModel(INavigation navigationService) : base(navigationService)
        {
            SetupRefresh();
            // Setup connectivity changed event handler
            Xamarin.Essentials.Connectivity.ConnectivityChanged += (sender, e) => OnPropertyChanged("IsOffline");

            Navigation = navigationService;
            ExecuteNavigateCommand = new Command<ICommand>(Navigate, (page) => IsActive);
            LogoutCommand = new Command(Logout, () => IsActive);

            MessagingCenter.Subscribe(this, "UpdateUserCustomer", (BasePageViewModel sender, UserCustomer obj) =>
            {
                // Each handler first checks whether this view model is still loaded in the
                // master-detail page; if it is not, the handler unsubscribes and ignores the
                // message.
                if (!(Application.Current.MainPage as MainMasterDetailPage).PageViewModelLoaded(this))
                {
                    MessagingCenter.Unsubscribe<BasePageViewModel, UserCustomer>(this, "UpdateUserCustomer");
                    return;
                }
                UserCustomer = obj;
            });
            MessagingCenter.Subscribe(this, "RefreshUserCustomer", async (BasePageViewModel sender) =>
            {
                if (!(Application.Current.MainPage as MainMasterDetailPage).PageViewModelLoaded(this))
                {
                    MessagingCenter.Unsubscribe<BasePageViewModel>(this, "RefreshUserCustomer");
                    return;
                }
                // The refresh is started on the thread pool and not awaited, so the message
                // handler returns at once.
                _ = Task.Run(async () =>
                  {
                      await RefreshDelayAsync(false, true, true);
                  });
            });
            MessagingCenter.Subscribe(this, "UserChangedMessage", async (UserChangedMessage message) =>
            {
                if (!(Application.Current.MainPage as MainMasterDetailPage).PageViewModelLoaded(this))
                {
                    MessagingCenter.Unsubscribe<UserChangedMessage>(this, "UserChangedMessage");
                    return;
                }
                // Raising User_UserCustomer makes bindings re-read its getter, which drops a
                // customer belonging to another user and updates the header text before the
                // refresh reloads the customers.
                OnPropertyChanged("User_UserCustomer");
                await RefreshDelayAsync(false, true, true);
            });
            NavigationRefresh();
        }

        /// <summary>
        /// Re-queries both commands so their IsActive-based CanExecute predicates are evaluated
        /// again.
        /// </summary>
        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();
            ExecuteNavigateCommand.ChangeCanExecute();
            LogoutCommand.ChangeCanExecute();
        }
        private async void Navigate(ICommand command)
        {
            using (new IsActionHandler(this))
            {
                // A null command, or one that cannot execute, is ignored; the target runs inside
                // an IsActionHandler scope.
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }
        public bool IconEnabled
        {
            get
            {
                return _iconEnabled;
            }
            set
            {
                SetProperty(ref _iconEnabled, value);
                // Also raises IconFileImageSource, because the Android icon choice depends on this
                // flag.
                OnPropertyChanged("IconFileImageSource");
            }
        }
        /// <summary>
        /// Hook with an empty default, called at the end of the constructor and whenever
        /// User_UserCustomer changes.
        /// </summary>
        public virtual void NavigationRefresh()
        {
        }
        public FileImageSource IconFileImageSource
        {
            get
            {
                // iOS always shows the menu icon; Android shows it only while IconEnabled is true;
                // every other case gets the blank image.
                if (Device.RuntimePlatform == "iOS")
                {
                    return new FileImageSource() { File = "ic_menu_white.png" };
                }
                else if (Device.RuntimePlatform == "Android" && IconEnabled)
                {
                    return new FileImageSource() { File = "ic_menu_white_24dp.png" };
                }
                else
                {
                    return new FileImageSource() { File = "ic_blank_4dp.png" };
                }
            }
        }

        /// <summary>
        /// Ends the session first, then shows the login page only if the application implements
        /// ILoginManager.
        /// </summary>
        private async void Logout()
        {
            using (new IsActionHandler(this))
            {
                await App.SessionManager.Logout();
                var app = Application.Current as ILoginManager;
                if (app != null)
                    await app.ShowLoginPage(false);
            }
        }

        void SetupRefresh()
        {
            // Both loaders store their result under UserCustomersKey, which is the key UpdateValue
            // reads back.
            FullRefresh = new Refresher(this)
            {
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync,
            };
        }
        protected async Task<BaseAPIModelDict> GetValueAsync()
        {
            var userCustomersModel = await App.SessionManager.GetAllUserCustomersAsync();
            return new BaseAPIModelDict()
            {
                { UserCustomersKey, userCustomersModel },
            };
        }
        protected BaseAPIModelDict GetValue()
        {
            var userCustomersModel = App.SessionManager.GetAllUserCustomers();
            return new BaseAPIModelDict()
            {
                { UserCustomersKey, userCustomersModel },
            };
        }
        /// <summary>
        /// Exactly one user customer selects it; zero or several clear any selection; a missing
        /// entry or one that is not a UniversalModel also clears it. With three customers and one
        /// selected, the selection is cleared. Always returns true.
        /// </summary>
        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            newModel.TryGetValue(UserCustomersKey, out BaseAPIModel userCustomers);
            var univ = userCustomers as UniversalModel;
            var allUserCustomers = univ?.AllUserCustomers;
            if (allUserCustomers != null)
            {
                if (allUserCustomers.Count() == 1)
                {
                    UserCustomer = allUserCustomers.First();
                }
                else if (UserCustomer != null)
                {
                    UserCustomer = null;
                }
            }
            else
            {
                UserCustomer = null;
            }
            return true;
        }
    }
}
