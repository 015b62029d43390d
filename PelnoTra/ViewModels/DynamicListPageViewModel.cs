using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using PelnoTra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    /// <summary>
    /// View model of a server-driven list page (title, info banner, searchable groups of entries,
    /// pull-to-refresh and the Scan toolbar item), and the app's router: NavigateTo fetches a URL,
    /// follows its redirects and pushes the page that the reply holds.
    /// </summary>
    public class DynamicListPageViewModel : RefreshContentPageViewModel
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _info;
        public string Info
        {
            get { return _info; }
            set { SetProperty(ref _info, value); }
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        private bool _isSearchable;
        public bool IsSearchable
        {
            get { return _isSearchable; }
            set { SetProperty(ref _isSearchable, value); }
        }

        private List<DynamicEntityGroup> _allGroups;
        public List<DynamicEntityGroup> AllGroups
        {
            get { return _allGroups; }
            set { SetProperty(ref _allGroups, value); }
        }

        /// <summary>
        /// The groups with only the entries that match SearchText. Groups that are not searchable
        /// are kept whole, and a searchable group with no match is left out.
        /// </summary>
        public List<DynamicEntityGroup> AllGroupsFiltered
        {
            get
            {
                var search = SearchText?.Trim().ToLower();
                if (AllGroups == null || string.IsNullOrEmpty(search))
                {
                    return AllGroups;
                }

                var filtered = new List<DynamicEntityGroup>();
                foreach (var group in AllGroups)
                {
                    if (!group.IsSearchable)
                    {
                        filtered.Add(group);
                        continue;
                    }

                    var filteredGroup = new DynamicEntityGroup(group.Title, group.ShortName, group.IsCachable, group.IsCrawlable, group.IsSearchable, group.AddURL)
                    {
                        Subtitle = group.Subtitle,
                        AddCommand = group.AddCommand,
                    };
                    filteredGroup.AddRange(group.Where(entity => Matches(entity, search)));

                    if (filteredGroup.Count > 0)
                    {
                        filtered.Add(filteredGroup);
                    }
                }
                return filtered;
            }
        }

        private DynamicEntity _selectedItem;
        public DynamicEntity SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        private NavigationStateModel _rootState;
        /// <summary>
        /// Where this list is: its URL and what was picked on the way to it.
        /// </summary>
        public NavigationStateModel RootState
        {
            get { return _rootState; }
            set { SetProperty(ref _rootState, value); }
        }

        public string ScanText { get { return "Scan"; } }

        /// <summary>
        /// A scan is sent to this list's URL, so the Scan item shows only when there is one.
        /// </summary>
        public bool ScanButtonIsVisible
        {
            get { return !string.IsNullOrWhiteSpace(RootState?.URL); }
        }

        public Command RefreshCommand { get; private set; }
        public Command SearchCommand { get; private set; }
        public Command DynamicEntitySelectedCommand { get; private set; }
        public Command NavigateToScanPageCommand { get; private set; }

        readonly string PageKey = "Page";
        private List<UniversalModel> _loadedReplies;

        public DynamicListPageViewModel(INavigation navigationService) : base(navigationService)
        {
            SetupRefresh();

            RefreshCommand = new Command(async () => await RefreshAsync(false, false, false, true, true), () => IsActive);
            SearchCommand = new Command(() => OnPropertyChanged(nameof(AllGroupsFiltered)), () => IsActive);
            DynamicEntitySelectedCommand = new Command(DynamicEntitySelected, () => IsActive);
            NavigateToScanPageCommand = new Command(NavigateToScanPage, () => IsActive);

            // Sent after an item was submitted, saved or deleted. A list whose page has left the
            // navigation stack unsubscribes on the next message.
            MessagingCenter.Subscribe<BasePageViewModel>(this, "RefreshNavigation", async (sender) =>
            {
                if (Navigation?.NavigationStack == null || !Navigation.NavigationStack.Any(page => page?.BindingContext == this))
                {
                    MessagingCenter.Unsubscribe<BasePageViewModel>(this, "RefreshNavigation");
                    return;
                }

                await RefreshAsync(false, false, true, true, false);
            });
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            RefreshCommand.ChangeCanExecute();
            SearchCommand.ChangeCanExecute();
            DynamicEntitySelectedCommand.ChangeCanExecute();
            NavigateToScanPageCommand.ChangeCanExecute();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(SearchText) || propertyName == nameof(AllGroups))
            {
                OnPropertyChanged(nameof(AllGroupsFiltered));
            }
            if (propertyName == nameof(RootState))
            {
                OnPropertyChanged(nameof(ScanButtonIsVisible));
            }
        }

        static bool Matches(DynamicEntity entity, string search)
        {
            return new[] { entity.MajorName, entity.MinorName, entity.LeftText, entity.RightText, entity.DetailText }
                .Any(text => text != null && text.ToLower().Contains(search));
        }

        /// <summary>
        /// Opens the tapped entry: its ExternalURL in the browser, else its URL in the app. The
        /// selection is cleared afterwards so the same row can be tapped again.
        /// </summary>
        async void DynamicEntitySelected()
        {
            var entity = SelectedItem;

            using (new IsActionHandler(this))
            {
                if (entity != null)
                {
                    if (!string.IsNullOrWhiteSpace(entity.ExternalURL))
                    {
                        try
                        {
                            await Browser.OpenAsync(entity.ExternalURL);
                        }
                        catch (UriFormatException)
                        {
                            await Dialogs.ErrorAlert(ErrorHelper.GenerateError(ErrorType.INVALID_URL, entity.ExternalURL));
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(entity.URL))
                    {
                        await NavigateToUrl(entity.URL);
                    }
                }
            }

            SelectedItem = null;
        }

        async void NavigateToScanPage()
        {
            using (new IsActionHandler(this))
            {
                var page = new ScanPage();
                page.BindingContext = new ScanPageViewModel(Navigation)
                {
                    ParentPage = page,
                    ParentViewModel = this,
                    NavigationState = RootState,
                };
                await Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// Opens a URL from this list, with this list's state.
        /// </summary>
        public Task<UniversalModel> NavigateToUrl(string url)
        {
            return NavigateTo(Navigation, RootState, url);
        }

        /// <summary>
        /// Fetches the URL and its redirects, folds each reply into the state and pushes the page
        /// of the last reply. An error reply is shown and ends the navigation. Returns the last
        /// reply handled.
        /// </summary>
        public static async Task<UniversalModel> NavigateTo(INavigation navigation, NavigationStateModel state, string url)
        {
            var replies = await App.SessionManager.GetPageEntityWithRedirectsAsync(url);

            // As in a list refresh, when the portal cannot be reached (offline, timeout) the
            // page is read from the local cache, if the cache holds it.
            var serverError = replies.LastOrDefault(nextReply => nextReply != null)?.Error;
            if (serverError != null && ErrorHelper.IsCachableError(serverError.ID))
            {
                var cachedReplies = App.SessionManager.GetPageEntityWithRedirects(url);
                if (cachedReplies.Count > 0 && cachedReplies.All(cachedReply => cachedReply?.Error == null))
                {
                    replies = cachedReplies;
                }
            }

            UniversalModel reply = null;
            UserCustomer userCustomer = null;
            string pageUrl = url;
            foreach (var nextReply in replies)
            {
                if (nextReply == null)
                {
                    continue;
                }
                reply = nextReply;
                userCustomer = reply.UserCustomer ?? userCustomer;

                if (reply.Error != null)
                {
                    await Dialogs.ErrorAlert(reply.Error);
                    return reply;
                }

                state = NavigationStateModel.UpdateState(reply, state);
                if (state == null)
                {
                    return reply;
                }

                if (!string.IsNullOrWhiteSpace(reply.Redirect))
                {
                    pageUrl = reply.Redirect;
                }
            }

            if (reply == null)
            {
                return null;
            }

            state.URL = pageUrl;
            var pageViewModel = await PushPage(navigation, state, reply);

            // The menu shows the customer of the page that was opened.
            if (pageViewModel != null && userCustomer != null)
            {
                MessagingCenter.Send(pageViewModel, "UpdateUserCustomer", userCustomer);
            }
            return reply;
        }

        /// <summary>
        /// Pushes the page for the object that the reply holds, with its view model, as the outbox
        /// does for an opened item.
        /// </summary>
        static async Task<BasePageViewModel> PushPage(INavigation navigation, NavigationStateModel state, UniversalModel reply)
        {
            BasePageViewModel pageViewModel = null;

            if (reply.AllPageEntities != null)
            {
                var listPageViewModel = new DynamicListPageViewModel(navigation)
                {
                    RootState = state
                };
                listPageViewModel.ShowState(state);
                pageViewModel = listPageViewModel;

                await navigation.PushAsync(new DynamicListPage
                {
                    BindingContext = listPageViewModel
                });
            }
            else if (reply.Form != null)
            {
                var form = new Form(state.Form, state.UserCustomer, state.Equipment);
                pageViewModel = await PushEditablePage<FormPage>(navigation, new FormPageViewModel(navigation), form.FormResponse, state);
            }
            else if (reply.ServiceLog != null)
            {
                pageViewModel = await PushEditablePage<ServiceLogPage>(navigation, new ServiceLogPageViewModel(navigation), reply.ServiceLog, state);
            }
            else if (reply.TaskModel != null)
            {
                pageViewModel = await PushEditablePage<TaskPage>(navigation, new TaskPageViewModel(navigation), reply.TaskModel, state);
            }
            else if (reply.Resource != null)
            {
                pageViewModel = await PushEditablePage<ResourcePage>(navigation, new ResourcePageViewModel(navigation), reply.Resource, state);
            }
            else if (reply.EquipmentTag != null)
            {
                pageViewModel = await PushEditablePage<EquipmentTagPage>(navigation, new EquipmentTagPageViewModel(navigation), reply.EquipmentTag, state);
            }
            else if (reply.EquipmentNote != null)
            {
                pageViewModel = await PushEditablePage<EquipmentNotePage>(navigation, new EquipmentNotePageViewModel(navigation), reply.EquipmentNote, state);
            }
            else if (reply.EquipmentAssignment != null)
            {
                pageViewModel = await PushEditablePage<EquipmentAssignmentPage>(navigation, new EquipmentAssignmentPageViewModel(navigation), reply.EquipmentAssignment, state);
            }
            else if (reply.EquipmentSpecifications != null)
            {
                pageViewModel = await PushEditablePage<EquipmentSpecificationsPage>(navigation, new EquipmentSpecificationsPageViewModel(navigation), reply.EquipmentSpecifications, state);
            }
            else if (reply.Equipment != null)
            {
                pageViewModel = await PushEditablePage<EquipmentPage>(navigation, new EquipmentPageViewModel(navigation), reply.Equipment, state);
            }

            return pageViewModel;
        }

        static async Task<BasePageViewModel> PushEditablePage<TPage>(INavigation navigation, EditablePageViewModel viewModel, EditableModel model, NavigationStateModel state)
            where TPage : Page, new()
        {
            viewModel.User = App.SessionManager.CurrentUser;
            viewModel.UserCustomer = state.UserCustomer;
            viewModel.Equipment = state.Equipment;
            viewModel.EditableModel = model;

            // The refresh is not awaited, so the page is pushed before it completes.
            viewModel.RefreshDelayAsync(true, false, false);

            var page = new TPage
            {
                BindingContext = viewModel
            };
            await navigation.PushAsync(page);

            return viewModel;
        }

        /// <summary>
        /// Shows the list page that the state holds. Returns false when it holds none.
        /// </summary>
        public bool ShowState(NavigationStateModel state)
        {
            var pageEntity = state?.DynamicPageEntity;
            if (pageEntity == null)
            {
                return false;
            }

            var groups = pageEntity.AllGroups;
            if (groups != null)
            {
                foreach (var group in groups)
                {
                    group.AddCommand = new Command<string>(async (addURL) => await NavigateToUrl(addURL));
                }
            }

            Title = pageEntity.Title;
            Info = pageEntity.Info;
            IsSearchable = groups != null && groups.Any(group => group.IsSearchable);
            AllGroups = groups;
            return true;
        }

        static NavigationStateModel FoldReplies(List<UniversalModel> replies, NavigationStateModel state)
        {
            if (replies == null)
            {
                return null;
            }

            foreach (var reply in replies)
            {
                if (reply == null)
                {
                    continue;
                }

                state = NavigationStateModel.UpdateState(reply, state);
                if (state == null)
                {
                    break;
                }
            }
            return state;
        }

        /// <summary>
        /// Reloads RootState's URL from the local cache and returns the state of the page it
        /// leads to.
        /// </summary>
        public virtual NavigationStateModel RefreshNavigationState()
        {
            _loadedReplies = RootState == null ? null : App.SessionManager.GetPageEntityWithRedirects(RootState.URL);
            return FoldReplies(_loadedReplies, RootState);
        }

        /// <summary>
        /// Reloads RootState's URL from the server and returns the state of the page it leads to.
        /// </summary>
        public virtual async Task<NavigationStateModel> RefreshNavigationStateAsync()
        {
            _loadedReplies = RootState == null ? null : await App.SessionManager.GetPageEntityWithRedirectsAsync(RootState.URL);
            return FoldReplies(_loadedReplies, RootState);
        }

        void SetupRefresh()
        {
            FullRefresh = new Refresher(this)
            {
                Clear = ClearState,
                Update = UpdateValue,
                Get = GetValue,
                GetAsync = GetValueAsync,
            };
        }

        /// <summary>
        /// Each reply goes under its own key, so the refresher sees their errors and changes; the
        /// state they lead to travels beside them.
        /// </summary>
        BaseAPIModelDict ToValue(NavigationStateModel state, List<UniversalModel> replies, bool fromPortal)
        {
            // The pages opened from this list carry the customer and equipment that its last refresh reached.
            if (state?.DynamicPageEntity != null)
            {
                RootState = state;
            }

            var valueDict = new NavigationStateDict { State = state, FromPortal = fromPortal };
            if (replies != null)
            {
                for (int i = 0; i < replies.Count; i++)
                {
                    if (replies[i] != null)
                    {
                        valueDict.Add(PageKey + i, replies[i]);
                    }
                }
            }
            return valueDict;
        }

        protected BaseAPIModelDict GetValue()
        {
            var state = RefreshNavigationState();
            return ToValue(state, _loadedReplies, false);
        }

        protected async Task<BaseAPIModelDict> GetValueAsync()
        {
            var state = await RefreshNavigationStateAsync();
            return ToValue(state, _loadedReplies, true);
        }

        protected bool UpdateValue(BaseAPIModelDict newModel)
        {
            var state = (newModel as NavigationStateDict)?.State;
            if (!ShowState(state))
            {
                return false;
            }

            // The menu follows the customer of the portal's reply, not that of the cached pass.
            var userCustomer = newModel.Values.OfType<UniversalModel>().LastOrDefault(reply => reply.UserCustomer != null)?.UserCustomer;
            if (userCustomer != null && ((NavigationStateDict)newModel).FromPortal)
            {
                MessagingCenter.Send(this as BasePageViewModel, "UpdateUserCustomer", userCustomer);
            }
            return true;
        }

        void ClearState()
        {
            Title = null;
            Info = null;
            IsSearchable = false;
            AllGroups = null;
        }

        class NavigationStateDict : BaseAPIModelDict
        {
            public NavigationStateModel State;
            public bool FromPortal;
        }
    }
}
