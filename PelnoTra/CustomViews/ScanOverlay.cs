/*
 * Lays out the overlay as a single-column grid of three bands, with a hint in the top band, the
 * aim line in the middle and the flash button in the bottom band. The button's Clicked is
 * re-raised as FlashButtonClicked, and the class holds no other state.
 */
using System;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Drawn over the camera view: a hint above, a red aiming line across the middle and a flash
    /// button below. The page toggles the torch when FlashButtonClicked is raised.
    /// </summary>
    public class ScanOverlay : ContentView
    {
        /// <summary>
        /// The sender is typed as Button, so handlers get the flash button without casting.
        /// </summary>
        public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

        public event FlashButtonClickedDelegate FlashButtonClicked;

        private readonly Button flashButton;

        public ScanOverlay()
        {
            // Only the button takes touches; the rest of the overlay lets them reach the camera.
            InputTransparent = false;
            CascadeInputTransparent = false;

            var topText = new Label
            {
                Text = "Hold the camera over a barcode or QR code",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            var aimLine = new BoxView
            {
                Color = Color.Red,
                HeightRequest = 2,
                Opacity = 0.6,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            flashButton = new Button
            {
                Text = "Flash",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                TextColor = Color.White
            };
            // The button is passed as sender in place of the untyped one. The ?. leaves a click
            // with no subscriber doing nothing.
            flashButton.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flashButton, e);

            var grid = new Grid { RowSpacing = 0, InputTransparent = false, CascadeInputTransparent = false };
            // The star heights 1:2:1 give the outer bands a quarter of the height each and the
            // middle band half. On an 800-unit overlay that is 200, 400 and 200.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The half-transparent black dims the camera above and below the middle band.
            var topBox = new ContentView { BackgroundColor = Color.Black.MultiplyAlpha(0.5), Content = topText, InputTransparent = true };
            var bottomBox = new ContentView { BackgroundColor = Color.Black.MultiplyAlpha(0.5), Content = flashButton };

            grid.Children.Add(topBox, 0, 0);
            // With the line centred in the middle band, it sits at the centre of the overlay.
            grid.Children.Add(aimLine, 0, 1);
            grid.Children.Add(bottomBox, 0, 2);

            Content = grid;
        }
    }
}
