using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PelnoTra.Layouts;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// One toggle button per notch; the chosen notches are Values. MaxSelected caps the selection
    /// (1 makes it a radio list, 0 means no cap): choosing one more drops the oldest choice. Values
    /// is always replaced by a new list, so its change is raised.
    /// </summary>
    public class RadioMultiPicker : WrapListLayout
    {
        public static readonly BindableProperty ValuesProperty = BindableProperty.Create(
            propertyName: "Values",
            returnType: typeof(List<MultiValueModel>),
            declaringType: typeof(RadioMultiPicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public List<MultiValueModel> Values
        {
            get { return (List<MultiValueModel>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public static readonly BindableProperty NotchesProperty = BindableProperty.Create(
            propertyName: "Notches",
            returnType: typeof(List<NotchValue>),
            declaringType: typeof(RadioMultiPicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public List<NotchValue> Notches
        {
            get { return (List<NotchValue>)GetValue(NotchesProperty); }
            set { SetValue(NotchesProperty, value); }
        }

        public int MaxSelected { get; set; }

        private bool updatingButtons;

        public RadioMultiPicker()
        {
            Orientation = WrapLayoutOrientation.VerticalWrap;
            ItemTemplate = new DataTemplate(CreateButton);
        }

        /// <summary>
        /// Adds a choice. An important value is set even while the picker is disabled (a value
        /// from the answer, not from the user).
        /// </summary>
        public void AddValue(MultiValueModel value, bool important = false)
        {
            if (value == null || (!important && !IsEnabled))
                return;

            var values = (Values ?? new List<MultiValueModel>())
                .Where(v => v.IntValue != value.IntValue)
                .ToList();
            values.Add(value);

            // The oldest choices go first when the cap is reached.
            while (MaxSelected > 0 && values.Count > MaxSelected)
                values.RemoveAt(0);

            Values = values;
        }

        private void RemoveValue(NotchValue notch)
        {
            if (!IsEnabled)
                return;

            Values = (Values ?? new List<MultiValueModel>())
                .Where(v => v.IntValue != notch.IntValue)
                .ToList();
        }

        private View CreateButton()
        {
            var button = new StatefulButton
            {
                SecondaryColor = Color.White,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            button.SetDynamicResource(StatefulButton.PrimaryColorProperty, "PositiveGreen");
            button.SetBinding(Button.TextProperty, "DisplayValue");
            button.IsEnabled = IsEnabled;

            button.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != nameof(StatefulButton.State) || updatingButtons)
                    return;

                if (button.BindingContext is NotchValue notch)
                {
                    if (button.State)
                        AddValue(notch.GetMultiValueModel());
                    else
                        RemoveValue(notch);
                }

                // A refused change (disabled picker) is put back from Values.
                UpdateButtons();
            };

            return button;
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Notches))
            {
                ItemsSource = Notches;
                UpdateButtons();
            }

            if (propertyName == nameof(Values))
                UpdateButtons();

            if (propertyName == nameof(IsEnabled))
            {
                foreach (var child in Children)
                    child.IsEnabled = IsEnabled;
            }
        }

        private void UpdateButtons()
        {
            updatingButtons = true;
            foreach (var button in Children.OfType<StatefulButton>())
            {
                var notch = button.BindingContext as NotchValue;
                button.State = notch != null && Values != null && Values.Any(v => v.IntValue == notch.IntValue);
            }
            updatingButtons = false;
        }
    }
}
