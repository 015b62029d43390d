using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Common base of the app's content pages.
    /// </summary>
    public class QuipContentPage : ContentPage
    {
    }
}
