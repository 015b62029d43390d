/*
 * Single-line entry whose DefaultValue shows as placeholder text while enabled and is filled into
 * empty Text on focus. The property-change and binding-context hooks keep Placeholder and
 * PlaceholderColor in step with DefaultValue and DefaultValueColor.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty DefaultValueProperty = BindableProperty.Create(
            propertyName: "DefaultValue",
            returnType: typeof(string),
            declaringType: typeof(ExtendedEntry),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public string DefaultValue
        {
            get { return (string)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly BindableProperty DefaultValueColorProperty = BindableProperty.Create(
            propertyName: "DefaultValueColor",
            returnType: typeof(Color),
            declaringType: typeof(ExtendedEntry),
            defaultValue: default(Color),
            defaultBindingMode: BindingMode.OneWay);

        public Color DefaultValueColor
        {
            get { return (Color)GetValue(DefaultValueColorProperty); }
            set { SetValue(DefaultValueColorProperty, value); }
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(DefaultValue))
            {
                SetDefaultValue();
            }

            if (propertyName == nameof(DefaultValueColor))
            {
                SetDefaultValueColorProperty();
            }

            // On gaining focus with empty Text and a non-empty DefaultValue, the default becomes
            // the real text; the assignment is queued on the main thread instead of being made
            // inside this handler.
            if (propertyName == "IsFocused" && IsFocused)
            {
                // Handle cases where control blurs before bindings complete
                if (string.IsNullOrEmpty(Text))
                {
                    if (!string.IsNullOrEmpty(DefaultValue))
                    {
                        Device.BeginInvokeOnMainThread(() => { Text = DefaultValue; });
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies both placeholder settings, since a new binding context may carry different
        /// defaults.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetDefaultValue();
            SetDefaultValueColorProperty();
        }

        /// <summary>
        /// With DefaultValue null or the entry disabled, no placeholder shows; IsEnabled is only
        /// consulted when this runs, on DefaultValue or binding-context changes.
        /// </summary>
        private void SetDefaultValue()
        {
            if (IsEnabled)
            {
                Placeholder = DefaultValue;
            }
            else
            {
                Placeholder = null;
            }
        }

        private void SetDefaultValueColorProperty()
        {
            PlaceholderColor = DefaultValueColor;
        }
    }
}
