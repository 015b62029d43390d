using Xamarin.Forms;

namespace PelnoTra.DependencyServices
{
    public static class ToggleForceKeyBoardHelper
    {
        /// <summary>
        /// Gives the entry the focus again, which brings its keyboard back up.
        /// </summary>
        public static void ForceOpenKeyboard(Entry entry)
        {
            entry.Focus();
        }
    }
}
