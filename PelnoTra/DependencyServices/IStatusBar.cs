using Xamarin.Forms;

namespace PelnoTra.DependencyServices
{
    /// <summary>
    /// The platform's status bar, found through DependencyService.
    /// </summary>
    public interface IStatusBar
    {
        void ChangeStatusBarColor(Color color);
    }
}
