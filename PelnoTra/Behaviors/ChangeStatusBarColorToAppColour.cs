/*
 * When attached to a page, sets the platform status bar to the app's main colour, read from
 * settings as a hex string, through the IStatusBar dependency service. Detaching does not change
 * the colour back.
 */
using PelnoTra.DependencyServices;
using Xamarin.Forms;

namespace PelnoTra.Behaviors
{
    public class ChangeStatusBarColorToAppColour : Behavior<ContentPage>
    {
        protected override void OnAttachedTo(ContentPage contentPage)
        {
            Color statusBarColor = Color.FromHex(PelnoTraCore.Settings.MainColour);
            if (statusBarColor != null)
            {
                DependencyService.Get<IStatusBar>().ChangeStatusBarColor(statusBarColor);
            }

            base.OnAttachedTo(contentPage);
        }

        protected override void OnDetachingFrom(ContentPage contentPage)
        {
            base.OnDetachingFrom(contentPage);
        }
    }
}
