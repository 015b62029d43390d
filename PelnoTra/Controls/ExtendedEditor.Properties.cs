/*
 * Multi-line editor whose DefaultValue appears as placeholder text while enabled and is copied
 * into empty Text when the editor gains focus. OnPropertyChanged reacts to DefaultValue,
 * DefaultValueColor and focus changes, and OnBindingContextChanged reapplies both placeholder
 * settings when a new binding context arrives.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    public partial class ExtendedEditor : Editor
    {
        /// <summary>
        /// Nullable line count, 4 unless set.
        /// </summary>
        public static readonly BindableProperty LineCountProperty = BindableProperty.Create(
            propertyName: "LineCount",
            returnType: typeof(int?),
            declaringType: typeof(ExtendedEditor),
            defaultValue: 4,
            defaultBindingMode: BindingMode.OneWay);

        public int? LineCount
        {
            get { return (int?)GetValue(LineCountProperty); }
            set { SetValue(LineCountProperty, value); }
        }

        public static readonly BindableProperty DefaultValueProperty = BindableProperty.Create(
            propertyName: "DefaultValue",
            returnType: typeof(string),
            declaringType: typeof(ExtendedEditor),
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
            declaringType: typeof(ExtendedEditor),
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

            // Acts only on gaining focus, when Text is empty and DefaultValue is not; the
            // assignment is queued on the main thread instead of being made inside this change
            // handler.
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
        /// A new binding context can change DefaultValue and its color, so both placeholder
        /// settings are reapplied from their current values.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetDefaultValue();
            SetDefaultValueColorProperty();
        }

        /// <summary>
        /// Disabled editors show no placeholder; this runs only on DefaultValue or binding-context
        /// changes, so IsEnabled is read as it stands at those moments.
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
            // With DefaultValueColor unset, this assigns default(Color).
            PlaceholderColor = DefaultValueColor;
        }
    }
}
