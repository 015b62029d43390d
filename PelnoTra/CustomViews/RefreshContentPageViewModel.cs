/*
 * Exposes a page's refresh operations through IRefreshService by handing each call to whatever
 * Refresher sits in FullRefresh. It also re-raises that Refresher's ValueChanged as its own event,
 * with this view model as the sender. Replacing FullRefresh moves the event subscription to the
 * new Refresher, so only the current one is forwarded.
 */
using System;
using System.Threading.Tasks;
using PelnoTra.Helpers;
using PelnoTra.Interfaces;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// View model whose data is loaded through FullRefresh. The IRefreshService members hand on
    /// to it, and do nothing while it is not set.
    /// </summary>
    public class RefreshContentPageViewModel : QuipContentPageViewModel, IRefreshService
    {
        private Refresher _fullRefresh;
        public Refresher FullRefresh
        {
            get { return _fullRefresh; }
            set
            {
                // Unhooking the old Refresher first means a replaced one no longer raises this
                // object's ValueChanged. Assigning the same instance again leaves exactly one
                // subscription rather than two.
                if (_fullRefresh != null)
                {
                    _fullRefresh.ValueChanged -= FullRefresh_ValueChanged;
                }
                _fullRefresh = value;
                if (_fullRefresh != null)
                {
                    _fullRefresh.ValueChanged += FullRefresh_ValueChanged;
                }
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public event EventHandler ValueChanged;

        public RefreshContentPageViewModel(INavigation navigationService) : base(navigationService)
        {
        }

        private void FullRefresh_ValueChanged(object sender, EventArgs e)
        {
            // The sender is replaced with this view model, while the event args pass through
            // unchanged.
            ValueChanged?.Invoke(this, e);
        }

        public bool Refresh(bool ShowLoading = false, bool suppressErrors = false, bool UIThreadUpdate = false)
        {
            // With no Refresher this reports false instead of throwing. The async variants below
            // use the same null-conditional fallback and return an already completed task holding
            // false.
            return FullRefresh?.Refresh(ShowLoading, suppressErrors, UIThreadUpdate) ?? false;
        }

        public Task<bool> RefreshAsync(bool ShowLoading = false, bool LoadingOnChange = false, bool suppressErrors = false, bool UIThreadUpdate = false, bool ForceUpdate = false)
        {
            return FullRefresh?.RefreshAsync(ShowLoading, LoadingOnChange, suppressErrors, UIThreadUpdate, ForceUpdate) ?? Task.FromResult(false);
        }

        public Task<bool> RefreshDelay(bool SetIsActive = false, bool suppressErrors = false, bool UIThreadUpdate = false)
        {
            return FullRefresh?.RefreshDelay(SetIsActive, suppressErrors, UIThreadUpdate) ?? Task.FromResult(false);
        }

        public Task<bool> RefreshDelayAsync(bool SetIsActive = false, bool suppressErrors = false, bool UIThreadUpdate = false)
        {
            return FullRefresh?.RefreshDelayAsync(SetIsActive, suppressErrors, UIThreadUpdate) ?? Task.FromResult(false);
        }

        public void ClearValue()
        {
            FullRefresh?.Clear?.Invoke();
        }
    }
}
