/*
 * Snaps a slider to a discrete set of notches, shows one label per notch, and exposes the chosen
 * notch through IntValue (two-way) and its ReturnValue through StringValue. When the thumb moves,
 * the handler finds the nearest notch, writes its IntValue and moves the thumb onto it, colouring
 * the track from that notch; an external IntValue change takes the same snapping path. The
 * notches' range sets the slider's Minimum and Maximum. When the list runs from high to low, the
 * position is mirrored so that the slider's low end matches the first listed notch. With no value,
 * the slider is greyed and parked on the DefaultValue notch or the first notch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using PelnoTra.Layouts;
using PelnoTra.Models;

namespace PelnoTra.Controls
{
    public class NotchedSlider : ContentView
    {
        /// <summary>
        /// Holds one label per notch in list order; the slider is handed to it in UpdateNotches.
        /// </summary>
        private SliderLayout displayGrid;
        private readonly Slider slider;

        public static readonly BindableProperty IntValueProperty = BindableProperty.Create(
            "IntValue",
            typeof(int?),
            typeof(NotchedSlider),
            null,
            BindingMode.TwoWay);
        public int? IntValue
        {
            get { return (int?)GetValue(IntValueProperty); }
            set { SetValue(IntValueProperty, value); }
        }

        public static readonly BindableProperty StringValueProperty = BindableProperty.Create(
           "StringValue",
           typeof(string),
           typeof(NotchedSlider),
           null,
           BindingMode.OneWayToSource);
        public string StringValue
        {
            get { return (string)GetValue(StringValueProperty); }
            set { SetValue(StringValueProperty, value); }
        }

        public static readonly BindableProperty DefaultValueProperty = BindableProperty.Create(
          "DefaultValue",
          typeof(int?),
          typeof(NotchedSlider),
          null,
          BindingMode.OneWay);
        public int? DefaultValue
        {
            get { return (int?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly BindableProperty NotchesProperty = BindableProperty.Create(
           "Notches",
           typeof(List<NotchValue>),
           typeof(NotchedSlider),
          null,
           BindingMode.OneWay);
        public List<NotchValue> Notches
        {
            get { return (List<NotchValue>)GetValue(NotchesProperty); }
            set { SetValue(NotchesProperty, value); }
        }


        /// <summary>
        /// True when the notch with the highest IntValue comes before the one with the lowest in
        /// Notches. For IntValues [5, 3, 1], the lowest is at index 2 and the highest at index 0,
        /// and 0 &lt; 2 gives true. A null or empty list gives false.
        /// </summary>
        public bool ReverseDirection
        {
            get
            {
                if (Notches == null)
                {
                    return false;
                }

                var firstValue = Notches.OrderBy(t => t.IntValue).FirstOrDefault();
                var lastValue = Notches.OrderByDescending(t => t.IntValue).FirstOrDefault();

                if (firstValue == null || lastValue == null)
                {
                    return false;
                }

                var firstValueIndex = Notches.IndexOf(firstValue);
                var lastValueIndex = Notches.IndexOf(lastValue);

                return lastValueIndex < firstValueIndex;
            }
        }

        /// <summary>
        /// Sorts the notches to run in the list's direction, descending when ReverseDirection and
        /// otherwise ascending; a new list is built on each read.
        /// </summary>
        public List<NotchValue> OrderedNotches
        {
            get
            {
                if (Notches == null)
                {
                    return null;
                }

                if (ReverseDirection)
                {
                    return Notches.OrderByDescending(t => t.IntValue).ToList();
                }

                return Notches.OrderBy(t => t.IntValue).ToList();
            }
        }

        /// <summary>
        /// Converts between the slider's raw position and notch values, mirroring within [Minimum,
        /// Maximum] when ReverseDirection. With range 1 to 5, a raw 2 reads as 4, and setting 4
        /// puts the raw value at 2. Setting null is ignored.
        /// </summary>
        protected double? _sliderValue
        {
            get
            {
                if (slider?.Value != null)
                {
                    if (ReverseDirection)
                    {
                        return slider.Maximum + slider.Minimum - slider.Value;
                    }

                    return slider.Value;
                }

                return null;
            }

            set
            {
                if (slider != null && value != null)
                {
                    if (ReverseDirection)
                    {
                        slider.Value = slider.Maximum + slider.Minimum - value.Value;
                        return;
                    }
                    slider.Value = value.Value;
                }
            }
        }

        /// <summary>
        /// The value-changed handler is detached while the range and labels are rebuilt, so range
        /// changes cannot snap or overwrite IntValue midway. At the end it is reattached and the
        /// current IntValue is applied again.
        /// </summary>
        private void UpdateNotches()
        {
            if (OrderedNotches != null)
            {
                slider.ValueChanged -= SliderOnValueChanged;
                if (OrderedNotches.Any())
                {
                    // The slider keeps Minimum below Maximum at every step: Maximum goes first
                    // only when the new Minimum is not below the old Maximum, and a single notch
                    // gets one step above it.
                    var minimum = OrderedNotches.Min(t => t.IntValue);
                    var maximum = Math.Max(OrderedNotches.Max(t => t.IntValue), minimum + 1);
                    if (minimum >= slider.Maximum)
                        slider.Maximum = maximum;
                    slider.Minimum = minimum;
                    slider.Maximum = maximum;
                }

                displayGrid.Children.Clear();
                foreach (var notch in Notches)
                {
                    var label = new Label { Text = notch.DisplayValue, HorizontalOptions = LayoutOptions.CenterAndExpand };
                    displayGrid.Children.Add(label);
                }
                displayGrid.SliderView = slider;

                slider.ValueChanged += SliderOnValueChanged;
                UpdateSliderValue();
            }
        }

        /// <summary>
        /// A new binding context can change every bindable property, so derived state is refreshed
        /// in dependency order: enabled state, then range and labels, then thumb position, then
        /// StringValue.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateIsEnabled();
            UpdateNotches();
            UpdateSliderValue();
            UpdateStringValue();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Update value
            if (propertyName == IntValueProperty.PropertyName)
            {
                UpdateSliderValue();
                UpdateStringValue();
            }

            if (propertyName == nameof(DefaultValue))
            {
                UpdateSliderValue();
                UpdateStringValue();
            }

            if (propertyName == nameof(Notches))
            {
                UpdateNotches();
                UpdateStringValue();
            }

            if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateIsEnabled();
            }
        }

        public NotchedSlider()
        {
            slider = new Slider();
            displayGrid = new SliderLayout { SliderOffset = 16 };
            slider.ValueChanged += SliderOnValueChanged;

            Content = displayGrid;
        }

        /// <summary>
        /// Writing IntValue raises OnPropertyChanged when the value differs, which runs
        /// UpdateSliderValue and UpdateStringValue; SetSliderValue then puts the thumb on the
        /// notch. Moving the thumb fires this handler again, but it finds the same notch, the
        /// slider value no longer changes, and it stops.
        /// </summary>
        private void SliderOnValueChanged(object sender, ValueChangedEventArgs valueChangedEventArgs)
        {
            if (OrderedNotches != null)
            {
                var closestNotch = GetClosestNotch(OrderedNotches, _sliderValue);
                IntValue = closestNotch?.IntValue;
                SetSliderValue(IntValue);
            }
        }

        // Set slider bar color
        private void SetSliderValue(NotchValue notchValue)
        {
            if (slider == null)
            {
                return;
            }

            if (notchValue != null)
            {
                // A notch without a Color gets a gray track and a blue thumb.
                if (notchValue.Color != null)
                {
                    slider.MinimumTrackColor = notchValue.Color.Value;
                    slider.MaximumTrackColor = notchValue.Color.Value;
                    slider.ThumbColor = notchValue.Color.Value;
                }
                else
                {
                    slider.MinimumTrackColor = Color.Gray;
                    slider.MaximumTrackColor = Color.Gray;
                    slider.ThumbColor = Color.Blue;
                }
                _sliderValue = notchValue.IntValue;
            }
            else
            {
                // With no value, the handler is detached while the thumb is parked, so placing it
                // on the default notch does not set IntValue; the faded thumb shows that nothing
                // is chosen.
                slider.ValueChanged -= SliderOnValueChanged;
                slider.MinimumTrackColor = Color.Gray;
                slider.MaximumTrackColor = Color.Gray;
                slider.ThumbColor = Color.Gray.MultiplyAlpha(0.2);

                if (OrderedNotches != null && OrderedNotches.Count > 0)
                {
                    // By default, first notch
                    var defaultNotch = OrderedNotches[0];

                    // Attempt to get specific default notch
                    if (DefaultValue != null)
                    {
                        // DefaultValue takes the nearest notch, not an exact match: with notches
                        // 0, 5 and 10, a default of 4 parks the thumb on 5.
                        defaultNotch = GetClosestNotch(OrderedNotches, DefaultValue.Value);
                    }

                    _sliderValue = defaultNotch.IntValue;
                }

                slider.ValueChanged += SliderOnValueChanged;
            }
        }

        /// <summary>
        /// Resolves an int to the nearest notch before styling; a null value shows the unset state.
        /// </summary>
        private void SetSliderValue(int? newValue)
        {
            NotchValue notch = null;
            if (newValue != null)
            {
                notch = GetClosestNotch(OrderedNotches, newValue.Value);
            }

            SetSliderValue(notch);
        }

        /// <summary>
        /// Same as the int overload, for a double position.
        /// </summary>
        private void SetSliderValue(double? newValue)
        {
            NotchValue notch = null;
            if (newValue != null)
            {
                notch = GetClosestNotch(OrderedNotches, newValue.Value);
            }

            SetSliderValue(notch);
        }

        // Get notch value and then update Slider view
        private void UpdateSliderValue()
        {
            int? sliderValue = null;
            if (Notches != null)
            {
                sliderValue = IntValue;
                if (IntValue != null)
                {
                    sliderValue = IntValue.Value;
                    SetSliderValue(sliderValue.Value);
                    return;
                }
            }

            // Without notches, even a set IntValue falls through to here and the unset state is
            // shown.
            SetSliderValue(sliderValue);
        }

        // From the list of notches, return the one most similar to the slider value, in order to give that notch value.
        public static NotchValue GetClosestNotch(List<NotchValue> Notches, double? sliderValue)
        {
            if (sliderValue == null)
            {
                return null;
            }

            if (!Notches.Any())
            {
                return null;
            }
            // Each step keeps the notch that is strictly closer, so on a tie the later one wins.
            // Notches 1 and 3 with value 2 are both 1 away, so 3 is returned.
            return Notches.Aggregate((x, y) => Math.Abs(x.IntValue - sliderValue.Value) < Math.Abs(y.IntValue - sliderValue.Value) ? x : y);
        }

        // Update object exterally, with clear updates.
        private void UpdateStringValue()
        {
            // Unlike snapping, StringValue needs an exact IntValue match, so an IntValue between
            // notches gives null. The property is OneWayToSource, so each write goes to the bound
            // source.
            if (IntValue != null && OrderedNotches != null)
            {
                var valueData = OrderedNotches.Where(a => a.IntValue == IntValue).FirstOrDefault();
                if (valueData == null)
                {
                    StringValue = null;
                    return;
                }

                StringValue = valueData.ReturnValue;
                return;
            }

            StringValue = null;
        }

        /// <summary>
        /// Copies the control's IsEnabled onto the inner slider.
        /// </summary>
        protected void UpdateIsEnabled()
        {
            slider.IsEnabled = IsEnabled;
        }
    }
}
