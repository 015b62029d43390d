/*
 * Shows a drop-down selection field by wrapping an ExtendedPicker and syncing it with the cell's
 * bindable properties. Value flows into the picker's IntValue. The picker's IntValue and
 * StringValue flow back out to Value and StringValue. The edit is recorded when the picker loses
 * focus. Notches supplies the picker's options and also decides whether the picker is enabled, and
 * DefaultValue is passed to the picker only while the cell is enabled.
 */
using System;
using System.Collections.Generic;
using PelnoTra.Controls;
using PelnoTra.Models;
using PelnoTra.Layouts;
using Xamarin.Forms;
using System.Linq;

namespace PelnoTra.Cells
{
    /// <summary>
    /// Select cell.
    /// </summary>
    public class SelectFieldCell : BaseLabelCell
    {
        /// <summary>
        /// Created once in the constructor and reused for every binding context the cell receives.
        /// </summary>
        readonly ExtendedPicker _extPicker;

        #region Properties

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(int?), typeof(SelectFieldCell),
                                    default(int?), BindingMode.TwoWay);

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly BindableProperty StringValueProperty =
            BindableProperty.Create(nameof(StringValue), typeof(string), typeof(SelectFieldCell),
                                    default(string), BindingMode.OneWayToSource);

        public string StringValue
        {
            get { return (string)GetValue(StringValueProperty); }
            set { SetValue(StringValueProperty, value); }
        }

        /// <summary>
        /// Passed to the picker as its DefaultValue only while the cell is enabled; see
        /// SetDefaultValue.
        /// </summary>
        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(nameof(DefaultValue), typeof(int?), typeof(SelectFieldCell),
                                    default(int?), BindingMode.OneWay, propertyChanged: null);

        public int? DefaultValue
        {
            get { return (int?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly BindableProperty NotchesProperty =
            BindableProperty.Create(nameof(Notches), typeof(List<NotchValue>), typeof(SelectFieldCell),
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
            // Puts the picker into the inherited contentFrame before returning the base layout.
            get
            {
                contentFrame.Content = _extPicker;
                return base.Content;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectFieldCell"/> class.
        /// </summary>
        public SelectFieldCell()
        {
            _extPicker = new ExtendedPicker()
            {
                PlaceholderColor = Color.Gray.MultiplyAlpha(0.35),
            };

            // Copies each picker change out to the cell's properties; writing Value runs SetValue,
            // which pushes the same number back into the picker.
            _extPicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ExtendedPicker.StringValue))
                    StringValue = _extPicker.StringValue;

                if (e.PropertyName == nameof(ExtendedPicker.IntValue))
                    Value = (int?)_extPicker.IntValue;
            };

            // The edit is marked on focus loss rather than on each value change, so a rebind that
            // only sets IntValue does not count as an edit.
            _extPicker.Unfocused += (sender, e) =>
            {
                SetLastEdited();
            };
        }

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            // A NullReferenceException from the base handler is swallowed so the picker is still
            // refreshed with the new context's value, default and options.
            try
            {
                base.OnBindingContextChanged();
            }
            catch(NullReferenceException) { }
            
            SetValue();
            SetDefaultValue();
            SetNotches();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Value))
                SetValue();

            if (propertyName == nameof(DefaultValue))
                SetDefaultValue();

            if (propertyName == nameof(IsEnabled))
                UpdateIsEnabled();

            // Only the options are replaced here; the picker's current IntValue is left as it was.
            if (propertyName == nameof(Notches))
                SetNotches();
        }

        #endregion

        void SetValue()
        {
            _extPicker.IntValue = Value;
        }

        void SetDefaultValue()
        {
            // A disabled cell passes null so the picker gets no default; this is evaluated only
            // when DefaultValue or the binding context changes, not when IsEnabled alone changes.
            if (IsEnabled)
                _extPicker.DefaultValue = DefaultValue;
            else
                _extPicker.DefaultValue = null;
        }

        void SetNotches()
        {
            _extPicker.Notches = Notches;
            // Goes through OnPropertyChanged so UpdateIsEnabled re-evaluates the picker against
            // the new list.
            OnPropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Updates the enabled state of the input.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();

            // The picker is enabled only for a non-null, non-empty option list on an enabled cell.
            if (Notches == null)
                _extPicker.IsEnabled = false;
            else
                _extPicker.IsEnabled = Notches.Any() && IsEnabled;
        }
    }
}
