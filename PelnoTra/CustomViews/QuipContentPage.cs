using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Common base of the app's content pages.
    /// </summary>
    public class QuipContentPage : ContentPage
    {
        /// <summary>
        /// Binds a property of the page to a path of its BindingContext. Inside a page the
        /// instance SetBinding(BindableProperty, BindingBase) hides the extension that takes a
        /// path, so the pages call this one.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            BindableObjectExtensions.SetBinding(this, targetProperty, path);
        }
    }
}
