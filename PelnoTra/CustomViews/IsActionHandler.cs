using System;
using PelnoTra.Interfaces;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Marks its target busy for the scope: SetIsActive(true) now and SetIsActive(false) on
    /// Dispose, and with showLoading the same for SetIsLoading. A target that is not IIsActive
    /// (or IIsLoading) is left alone.
    /// </summary>
    public class IsActionHandler : IDisposable
    {
        private readonly IIsActive _activeTarget;
        private readonly IIsLoading _loadingTarget;
        private bool _disposed;

        public IsActionHandler(object target, bool enableControls = false, bool showLoading = false)
        {
            _activeTarget = target as IIsActive;
            _loadingTarget = showLoading ? target as IIsLoading : null;

            _activeTarget?.SetIsActive(true);
            _loadingTarget?.SetIsLoading(true);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            _loadingTarget?.SetIsLoading(false);
            _activeTarget?.SetIsActive(false);
        }
    }
}
