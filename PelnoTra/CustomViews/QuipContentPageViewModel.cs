using System;
using PelnoTra.Interfaces;
using PelnoTra.ViewModels;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Base view model of a page: holds the page's navigation and the busy state that gates the
    /// commands. IsActive is true while no action runs; SetIsActive(true) marks an action as
    /// running and SetIsActive(false) ends it, so scopes can nest.
    /// </summary>
    public class QuipContentPageViewModel : BasePageViewModel, IIsActive, IIsLoading
    {
        private readonly object _stateLock = new object();
        private int _runningActions;
        private int _runningLoads;

        public INavigation Navigation { get; set; }

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _runningActions == 0; }
        }

        public bool IsLoading
        {
            get { return _runningLoads > 0; }
        }

        public QuipContentPageViewModel(INavigation navigationService)
        {
            Navigation = navigationService;
        }

        /// <summary>
        /// Returns true when IsActive changed.
        /// </summary>
        public bool SetIsActive(bool value)
        {
            bool changed;
            lock (_stateLock)
            {
                var wasActive = IsActive;
                if (value)
                {
                    _runningActions++;
                }
                else if (_runningActions > 0)
                {
                    _runningActions--;
                }
                changed = wasActive != IsActive;
            }

            if (changed)
            {
                OnPropertyChanged(nameof(IsActive));
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
                UpdateCanExecute();
            }
            return changed;
        }

        /// <summary>
        /// Returns true when IsLoading changed.
        /// </summary>
        public bool SetIsLoading(bool value)
        {
            bool changed;
            lock (_stateLock)
            {
                var wasLoading = IsLoading;
                if (value)
                {
                    _runningLoads++;
                }
                else if (_runningLoads > 0)
                {
                    _runningLoads--;
                }
                changed = wasLoading != IsLoading;
            }

            if (changed)
            {
                OnPropertyChanged(nameof(IsLoading));
            }
            return changed;
        }

        /// <summary>
        /// Runs whenever IsActive changes; derived view models re-query their commands here.
        /// </summary>
        protected virtual void UpdateCanExecute()
        {
        }
    }
}
