/*
 * When attached to a page, paints the platform status bar white through the IStatusBar dependency
 * service. Detaching does not restore any earlier colour.
 */
using PelnoTra.DependencyServices;
using Xamarin.Forms;

namespace PelnoTra.Behaviors
{
    public class ChangeStatusBarColorToWhite : Behavior<ContentPage>
    {
        protected override void OnAttachedTo(ContentPage contentPage)
        {
            DependencyService.Get<IStatusBar>().ChangeStatusBarColor(Color.White);

            base.OnAttachedTo(contentPage);
        }

        protected override void OnDetachingFrom(ContentPage contentPage)
        {
            base.OnDetachingFrom(contentPage);
        }
    }
}
