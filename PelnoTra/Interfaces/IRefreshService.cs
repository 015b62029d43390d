/*
 * Covers a refreshable value with a ValueChanged event, synchronous, async and delayed refresh
 * entry points that each return a bool (wrapped in a Task where async), and a ClearValue reset.
 * Every flag parameter defaults to false, so callers name only the flags they want set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelnoTra.Interfaces
{
    public interface IRefreshService
    {
        event EventHandler ValueChanged;

        bool Refresh(bool ShowLoading = false,
                     bool suppressErrors = false,
                     bool UIThreadUpdate = false);

        /// <summary>
        /// Only RefreshAsync takes LoadingOnChange and ForceUpdate.
        /// </summary>
        Task<bool> RefreshAsync(bool ShowLoading = false,
                                bool LoadingOnChange = false,
                                bool suppressErrors = false,
                                bool UIThreadUpdate = false,
                                bool ForceUpdate = false);

        Task<bool> RefreshDelay(bool SetIsActive = false,
                                bool suppressErrors = false,
                                bool UIThreadUpdate = false);

        Task<bool> RefreshDelayAsync(bool SetIsActive = false,
                                     bool suppressErrors = false,
                                     bool UIThreadUpdate = false);

        void ClearValue();
    }
}
