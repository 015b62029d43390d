/*
 * An editor for one key and value pair, drawn inside a bordered frame with the key above the
 * value. The key appears either as a read-only label or as an editable entry, depending on
 * EditKey. Key and Value travel both ways: the entries' TextChanged handlers write typed text into
 * the properties, and OnPropertyChanged sends property changes back to the controls through the
 * Update methods. The same four Update methods run at construction and after every binding context
 * change. The view's inherited IsEnabled is copied onto both entries.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    public class EquipmentSpecificationView : ContentView
    {
        public static readonly BindableProperty KeyProperty = BindableProperty.Create("Key", typeof(string), typeof(EquipmentSpecificationView), null, BindingMode.TwoWay);
        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set
            {
                SetValue(KeyProperty, value);
            }
        }

        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(string), typeof(EquipmentSpecificationView), null, BindingMode.TwoWay);
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// EditKey is OneWay and defaults to false, so the key is read-only unless a binding turns
        /// editing on.
        /// </summary>
        public static readonly BindableProperty EditKeyProperty = BindableProperty.Create("EditKey", typeof(bool), typeof(EquipmentSpecificationView), false, BindingMode.OneWay);
        public bool EditKey
        {
            get { return (bool)GetValue(EditKeyProperty); }
            set
            {
                SetValue(EditKeyProperty, value);
            }
        }

        private readonly Label keyLabel;
        private readonly Entry keyEntry;
        /// <summary>
        /// keyView holds whichever key control is active. Both keyLabel and keyEntry stay alive, so
        /// swapping between them keeps their text.
        /// </summary>
        private readonly ContentView keyView;
        private readonly Entry valueEntry;

        public EquipmentSpecificationView()
        {
            keyLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
            keyEntry = new Entry { Placeholder = "Type" };
            keyView = new ContentView();
            valueEntry = new Entry { Placeholder = "Value" };
            // Typing sets Key, and OnPropertyChanged then calls UpdateKey, which writes the same
            // string back to the entry. No further TextChanged follows because the text is
            // unchanged.
            keyEntry.TextChanged += (sender, e) => Key = e.NewTextValue;
            valueEntry.TextChanged += (sender, e) => Value = e.NewTextValue;

            var layoutStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 4,
                Children = { keyView, valueEntry }
            };

            // The Update calls touch only the child controls, which already exist at this point,
            // so running them before the frame is built is fine.
            UpdateKey();
            UpdateValue();
            UpdateEditKey();
            UpdateIsEnabled();

            var rootFrame = new Frame
            {
                Content = layoutStackLayout,
                HasShadow = false,
                CornerRadius = 0,
                Padding = new Thickness(8, 8)
            };
            // The border colour comes from the "SmokyWhite" resource and follows it if the
            // resource changes.
            rootFrame.SetDynamicResource(Frame.BorderColorProperty, "SmokyWhite");

            Content = rootFrame;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            UpdateKey();
            UpdateValue();
            UpdateEditKey();
            UpdateIsEnabled();
        }

        /// <summary>
        /// Each branch is independent, and only the four listed names cause a control update. Other
        /// property changes, such as layout ones, just go to the base class.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == nameof(Key))
            {
                UpdateKey();
            }

            if(propertyName == nameof(Value))
            {
                UpdateValue();
            }

            if(propertyName == nameof(EditKey))
            {
                UpdateEditKey();
            }

            if(propertyName == nameof(IsEnabled))
            {
                UpdateIsEnabled();
            }
        }

        /// <summary>
        /// Both key controls are updated, so whichever one keyView shows after an EditKey change
        /// already holds the current key.
        /// </summary>
        protected void UpdateKey()
        {
            keyLabel.Text = Key;
            keyEntry.Text = Key;
        }

        protected void UpdateValue()
        {
            // Key and Value are TwoWay, and the entries write typed text back to them.
            valueEntry.Text = Value;
        }

        /// <summary>
        /// Swapping keyView's content is the only effect of EditKey. The text in both controls
        /// comes from UpdateKey.
        /// </summary>
        protected void UpdateEditKey()
        {
            if(EditKey)
            {
                keyView.Content = keyEntry;
            }
            else
            {
                keyView.Content = keyLabel;
            }
        }

        /// <summary>
        /// Only the entries are enabled or disabled. keyLabel cannot be edited, so it is left as it
        /// is.
        /// </summary>
        protected void UpdateIsEnabled()
        {
            keyEntry.IsEnabled = IsEnabled;
            valueEntry.IsEnabled = IsEnabled;
        }
    }
}
