/*
 * Uses a NotchedSlider as the cell's input, carrying its integer value both ways through Value and
 * its string value out to StringValue. The constructor's handler copies slider changes up,
 * stamping an edit only when IntValue differs from Value. The Set helpers push Value, DefaultValue
 * and Notches down when they change or when the binding context changes. Because SetValue writes
 * unconditionally, the inequality check in the handler is what stops a pushed value from returning
 * as an edit. Setting notches also recomputes whether the slider is enabled.
 */
using System.Collections.Generic;
using PelnoTra.Controls;
using PelnoTra.Models;
using Xamarin.Forms;
using System.Linq;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Slider cell: a NotchedSlider whose chosen notch is written to Value and its ReturnValue to
    /// StringValue.
    /// </summary>
    public class SliderFieldCell : BaseLabelCell
    {
        /// <summary>
        /// Created in the constructor and reused across binding contexts.
        /// </summary>
        readonly NotchedSlider _slider;

        #region Properties

        /// <summary>
        /// Two-way; the slider's handler writes it only when IntValue differs, and each change is
        /// pushed back to the slider by SetValue.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(int?), typeof(SliderFieldCell),
                                    default(int?), BindingMode.TwoWay);

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// OneWayToSource: a binding only carries the slider's string out to the source, never a
        /// source value into the cell.
        /// </summary>
        public static readonly BindableProperty StringValueProperty =
            BindableProperty.Create(nameof(StringValue), typeof(string), typeof(SliderFieldCell),
                                    default(string), BindingMode.OneWayToSource);

        public string StringValue
        {
            get { return (string)GetValue(StringValueProperty); }
            set { SetValue(StringValueProperty, value); }
        }

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(nameof(DefaultValue), typeof(int?), typeof(SliderFieldCell),
                                    default(int?), BindingMode.OneWay, propertyChanged: null);

        public int? DefaultValue
        {
            get { return (int?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// The default list is a single instance created when the property is registered, so it is
        /// shared by every cell that never assigns Notches.
        /// </summary>
        public static readonly BindableProperty NotchesProperty =
            BindableProperty.Create(nameof(Notches), typeof(List<NotchValue>), typeof(SliderFieldCell),
                                    new List<NotchValue>(), propertyChanged: null);

        public List<NotchValue> Notches
        {
            get { return (List<NotchValue>)GetValue(NotchesProperty); }
            set { SetValue(NotchesProperty, value); }
        }

        /// <summary>
        /// Content
        /// </summary>
        /// <value>The content.</value>
        public override View Content
        {
            get
            {
                // Each read places the slider in the base cell's frame before returning the base
                // content.
                contentFrame.Content = _slider;
                return base.Content;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SliderFieldCell"/> class.
        /// </summary>
        public SliderFieldCell()
        {
            _slider = new NotchedSlider();

            // A notch the slider snapped to differs from Value only when the user moved it, so
            // only then is the edit stamped.
            _slider.PropertyChanged += (sender, e) =>
            {
                // StringValue is copied on every change, with no comparison and no edit stamp.
                if (e.PropertyName == nameof(NotchedSlider.StringValue))
                    StringValue = _slider.StringValue;

                if (e.PropertyName == nameof(NotchedSlider.IntValue) && _slider.IntValue != Value)
                {
                    Value = _slider.IntValue;
                    SetLastEdited();
                }
            };
        }

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Notches are applied before Value and DefaultValue, and SetNotches also recomputes
            // the slider's enabled state.
            SetNotches();
            SetValue();
            SetDefaultValue();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Value))
                SetValue();

            if (propertyName == nameof(DefaultValue))
                SetDefaultValue();

            if (propertyName == nameof(Notches))
                SetNotches();
        }

        #endregion

        void SetValue()
        {
            // Written unconditionally; when Value came from the slider, the handler then finds
            // IntValue equal to Value, for example 3 and 3, and neither rewrites Value nor stamps
            // an edit.
            _slider.IntValue = Value;
        }

        void SetDefaultValue()
        {
            _slider.DefaultValue = DefaultValue;
        }

        void SetNotches()
        {
            _slider.Notches = Notches;
            // The slider's enabled state depends on Notches, so it is recomputed here.
            UpdateIsEnabled();
        }

        /// <summary>
        /// Updates the enabled state of the input.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();

            // The slider is enabled only when the cell is enabled and at least one notch exists.
            if (Notches == null)
                _slider.IsEnabled = false;
            else
                _slider.IsEnabled = Notches.Any() && IsEnabled;
        }
    }
}
