/*
 * Loads a BaseAPIModelDict through caller-supplied delegates and passes it to the Update delegate,
 * remembering the last model applied and raising ValueChanged after each apply. Get is the
 * synchronous source, also used in RefreshAsync as a cache fallback, and GetAsync is the
 * asynchronous one. The first error of a model goes to ErrorAction, which by default shows an
 * alert and returns false. RefreshingObject is the owner whose busy flags are set through
 * IsActionHandler or, when it is a RefreshContentPageViewModel, through its own setters.
 * RefreshDelay chains the two: a synchronous load first, then an asynchronous one.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Plugin.InputKit.Shared.Controls;
using PelnoTra.CustomViews;
using PelnoTra.Interfaces;
using PelnoTra.Models;

namespace PelnoTra.Helpers
{
    public class Refresher : IRefreshService
    {
        public delegate void ClearValueDel();
        /// <summary>
        /// Clear starts out subscribed to ClearValue, but no method in this class invokes it.
        /// </summary>
        public ClearValueDel Clear;
        public delegate bool UpdateValueDel(BaseAPIModelDict newModel);
        /// <summary>
        /// Update must be assigned before any refresh, since SetValue invokes it directly; likewise
        /// Get and GetAsync are called without checks.
        /// </summary>
        public UpdateValueDel Update;
        public delegate BaseAPIModelDict GetValueDel();
        public GetValueDel Get;
        public delegate Task<BaseAPIModelDict> GetValueAsyncDel();
        public GetValueAsyncDel GetAsync;
        public delegate bool ActionOnErrorDel(Error error);
        /// <summary>
        /// ErrorAction is multicast. The constructor adds ActionOnError, so any handler added with
        /// += also runs, and only the last handler's return value reaches the caller.
        /// </summary>
        public ActionOnErrorDel ErrorAction;

        /// <summary>
        /// This holds the model from the last SetValue. RefreshAsync compares each response against
        /// it to skip applying unchanged data.
        /// </summary>
        private BaseAPIModelDict LastValue = null;

        public object RefreshingObject;

        public event EventHandler ValueChanged;

        public virtual bool ActionOnError(Error error)
        {
            // The alert is only queued on the main thread, so the method returns false at once
            // without waiting for the dialog.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Dialogs.ErrorAlert(error);
            });
            return false;
        }

        protected virtual void OnValueChanged()
        {
            ValueChanged?.Invoke(this, null);
        }

        public virtual void ClearValue() { }

        public Refresher(object refreshingObject)
        {
            RefreshingObject = refreshingObject;
            ErrorAction += ActionOnError;
            Clear += ClearValue;
        }
        
        /// <summary>
        /// The order is to apply, then record, then notify. The result is Update's own success, not
        /// the error status of the model.
        /// </summary>
        private bool SetValue(BaseAPIModelDict newModel)
        {
            var Success = Update.Invoke(newModel);
            LastValue = newModel;
            OnValueChanged();
            return Success;
        }

        /// <summary>
        /// No error gives true. An error gives false when suppressed, otherwise whatever
        /// ErrorAction returns, which is false with the default handler.
        /// </summary>
        public bool ProcessError(BaseAPIModelDict uModel, bool suppressErrors = false)
        {
            var error = uModel.GetFirstError();
            if (error != null)
            {
                if (suppressErrors)
                {
                    return false;
                }
                else
                {
                    return ErrorAction(error);
                }
            }
            else
            {
                return true;
            }
        }

        public bool Refresh(bool ShowLoading = false, bool suppressErrors = false, bool UIThreadUpdate = false)
        {
            bool success;
            // The handler is disposed when the block ends, even if Get throws.
            using (new IsActionHandler(RefreshingObject, true, false))
            {
                var response = Get();
                success = ProcessError(response, suppressErrors);

                // Here SetValue is queued and may run after Refresh has returned, so LastValue and
                // ValueChanged change only later. The response is applied even when ProcessError
                // failed.
                if (UIThreadUpdate)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SetValue(response);
                    });
                } else
                {
                    SetValue(response);
                }
            }

            // IsRefreshing is cleared only when the block completes without an exception.
            if (RefreshingObject is RefreshContentPageViewModel refreshable)
            {
                refreshable.IsRefreshing = false;
            }

            return success;
        }

        public async Task<bool> RefreshAsync(bool ShowLoading = false, bool LoadingOnChange = false, bool suppressErrors = false, bool UIThreadUpdate = false, bool ForceUpdate = false)
        {
            if (ShowLoading && RefreshingObject is RefreshContentPageViewModel refreshable)
            {
                refreshable.SetIsActive(true);
                refreshable.SetIsLoading(true);
            }

            bool success = false;

            try
            {
                var response = await GetAsync();

                var responseError = response.GetFirstError();
                // For a cachable error, the synchronous source is read and replaces the response.
                // The one exception is when the cache reports DATA_NOT_CACHED and the server
                // failed with SERVER_REQUEST_FAILED; then the server response and its error are
                // kept.
                if (responseError != null && ErrorHelper.IsCachableError(responseError.ID))
                {
                    var dataCache = Get();

                    if (
                        dataCache.GetFirstError()?.ID != ErrorType.DATA_NOT_CACHED || 
                        responseError == null || 
                        responseError.ID != ErrorType.SERVER_REQUEST_FAILED
                        )
                    {
                        response = dataCache;
                    }
                }

                success = ProcessError(response, suppressErrors);

                // Updated compares against LastValue, and ForceUpdate applies the response even
                // when nothing changed.
                var differentResults = response.Updated(LastValue);

                if (LoadingOnChange)
                {
                    if (differentResults | ForceUpdate)
                    {
                        // Here the owner is flagged through IsActionHandler for a fixed 500 ms
                        // delay before the value is applied.
                        using (new IsActionHandler(RefreshingObject, true, true))
                        {
                            await Task.Delay(500);
                            if (UIThreadUpdate)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    SetValue(response);
                                });
                            } else
                            {
                                SetValue(response);
                            }

                        }
                    }
                }
                else
                {
                    if (differentResults | ForceUpdate)
                    {
                        if (UIThreadUpdate)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                SetValue(response);
                            });
                        }
                        else
                        {
                            SetValue(response);
                        }
                    }
                }
            }
            finally
            {
                // In finally, the active and loading flags are reset even if GetAsync throws,
                // while IsRefreshing below is reset only on normal completion.
                if (ShowLoading && RefreshingObject is RefreshContentPageViewModel refreshable2)
                {
                    refreshable2.SetIsActive(false);
                    refreshable2.SetIsLoading(false);
                }
            }

            if (RefreshingObject is RefreshContentPageViewModel refreshable3)
            {
                refreshable3.IsRefreshing = false;
            }

            return success;
        }

        /// <summary>
        /// This first runs a synchronous load with errors suppressed. If it succeeds, true is
        /// returned at once and RefreshAsync runs without being awaited, with SetIsActive as
        /// LoadingOnChange. Otherwise the asynchronous refresh is returned, with SetIsActive passed
        /// positionally as ShowLoading.
        /// </summary>
        public Task<bool> RefreshDelay(bool SetIsActive = false, bool suppressErrors = false, bool UIThreadUpdate = false)
        {
            if (Refresh(suppressErrors: true, UIThreadUpdate: UIThreadUpdate))
            {
                RefreshAsync(LoadingOnChange: SetIsActive, suppressErrors: suppressErrors, UIThreadUpdate: UIThreadUpdate);
                return Task.FromResult(true);
            }
            else
            {
                return RefreshAsync(SetIsActive, suppressErrors: suppressErrors, UIThreadUpdate: UIThreadUpdate);
            }
        }

        public async Task<bool> RefreshDelayAsync(bool SetIsActive = false, bool suppressErrors = false, bool UIThreadUpdate = false)
        {
            return await RefreshDelay(SetIsActive, suppressErrors: suppressErrors, UIThreadUpdate: UIThreadUpdate);
        }
    }
}
