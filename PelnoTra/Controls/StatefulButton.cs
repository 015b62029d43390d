/*
 * Keeps a boolean State and redraws from it: each click inverts State, and any change to State,
 * PrimaryColor, SecondaryColor or TrueImage runs UpdateAppearance, which recomputes
 * BackgroundColor and ImageSource. Those two are therefore derived values, and anything set on
 * them directly is overwritten at the next change. A listener on PropertyChanged for State sees
 * every click, and also every change made from code; RadioMultiPicker relies on this to track its
 * choices.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Toggle button: each click flips State. While State is true it shows PrimaryColor and
    /// TrueImage, otherwise SecondaryColor and no image.
    /// </summary>
    public class StatefulButton : Button
    {
        /// <summary>
        /// Shown only while State is true; a new value redraws at once through OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty PrimaryColorProperty = BindableProperty.Create(
            propertyName: "PrimaryColor",
            returnType: typeof(Color),
            declaringType: typeof(StatefulButton),
            defaultValue: Color.Green,
            defaultBindingMode: BindingMode.OneWay);

        public Color PrimaryColor
        {
            get { return (Color)GetValue(PrimaryColorProperty); }
            set { SetValue(PrimaryColorProperty, value); }
        }

        /// <summary>
        /// Shown while State is false, which is the starting state, so this is the colour of a new
        /// button.
        /// </summary>
        public static readonly BindableProperty SecondaryColorProperty = BindableProperty.Create(
            propertyName: "SecondaryColor",
            returnType: typeof(Color),
            declaringType: typeof(StatefulButton),
            defaultValue: Color.White,
            defaultBindingMode: BindingMode.OneWay);

        public Color SecondaryColor
        {
            get { return (Color)GetValue(SecondaryColorProperty); }
            set { SetValue(SecondaryColorProperty, value); }
        }

        /// <summary>
        /// Two-way, so a click reaches the bound source.
        /// </summary>
        public static readonly BindableProperty StateProperty = BindableProperty.Create(
            propertyName: "State",
            returnType: typeof(bool),
            declaringType: typeof(StatefulButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// While State is false ImageSource is cleared to null whatever this holds, so the image
        /// appears only in the true state.
        /// </summary>
        public static readonly BindableProperty TrueImageProperty = BindableProperty.Create(
            propertyName: "TrueImage",
            returnType: typeof(FileImageSource),
            declaringType: typeof(StatefulButton),
            defaultValue: default(FileImageSource),
            defaultBindingMode: BindingMode.OneWay);

        public FileImageSource TrueImage
        {
            get { return (FileImageSource)GetValue(TrueImageProperty); }
            set { SetValue(TrueImageProperty, value); }
        }

        public StatefulButton()
        {
            // State is a two-way property, so flipping it here also pushes the new value to a
            // bound source and raises PropertyChanged for State.
            Clicked += (sender, e) =>
            {
                State = !State;
            };
            // Defaults raise no property change, so without this call a new button would keep the
            // platform background instead of SecondaryColor.
            UpdateAppearance();
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // BackgroundColor and ImageSource are not in this list, so the assignments made by
            // UpdateAppearance do not call it again.
            if (propertyName == nameof(State) ||
                propertyName == nameof(PrimaryColor) ||
                propertyName == nameof(SecondaryColor) ||
                propertyName == nameof(TrueImage))
            {
                UpdateAppearance();
            }
        }

        private void UpdateAppearance()
        {
            // For example, with State true and PrimaryColor Green the background is Green and
            // TrueImage shows; with State false it is SecondaryColor and no image.
            BackgroundColor = State ? PrimaryColor : SecondaryColor;
            ImageSource = State ? TrueImage : null;
        }
    }
}
