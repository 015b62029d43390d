/*
 * Shows a single-choice radio field by wrapping a RadioMultiPicker that is capped at one
 * selection. A bound Value is matched against the notch list and pushed into the picker as its
 * selected item. When the user changes the picker's Values, the first entry's StringValue and
 * IntValue are written back to StringValue and Value, and the edit is recorded. A change to
 * Notches replaces the picker's options, then re-applies Value and recomputes the enabled state.
 * ForceVertical switches the picker between a single vertical column and a wrapping vertical
 * layout.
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
    /// Radio Select cell.
    /// </summary>
    public class RadioSelectCell : BaseLabelCell
    {
        #region Properties

        /// <summary>
        /// Two-way, so a pick made in the picker reaches the bound source and a source change
        /// re-selects the matching notch; null means nothing is selected.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(int?), typeof(SelectFieldCell),
                                    default(int?), BindingMode.TwoWay);

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// One-way-to-source: the label of the selected notch is only published to the binding
        /// source and is never read back into the picker.
        /// </summary>
        public static readonly BindableProperty StringValueProperty =
            BindableProperty.Create(nameof(StringValue), typeof(string), typeof(SelectFieldCell),
                                    default(string), BindingMode.OneWayToSource);

        public string StringValue
        {
            get { return (string)GetValue(StringValueProperty); }
            set { SetValue(StringValueProperty, value); }
        }

        public static readonly BindableProperty DefaultValueProperty =
            BindableProperty.Create(nameof(DefaultValue), typeof(int?), typeof(SelectFieldCell),
                                    default(int?), propertyChanged: null);

        public int? DefaultValue
        {
            get { return (int?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// Options offered by the picker; each NotchValue's IntValue is what Value is matched
        /// against.
        /// </summary>
        public static readonly BindableProperty NotchesProperty =
            BindableProperty.Create(nameof(Notches), typeof(List<NotchValue>), typeof(RadioMultiSelectCell),
                                    new List<NotchValue>(), propertyChanged: null);

        public List<NotchValue> Notches
        {
            get { return (List<NotchValue>)GetValue(NotchesProperty); }
            set { SetValue(NotchesProperty, value); }
        }

        public static readonly BindableProperty ForceVerticalProperty =
            BindableProperty.Create(nameof(ForceVertical), typeof(bool), typeof(RadioMultiSelectCell),
                                    false, propertyChanged: null);

        public bool ForceVertical
        {
            get { return (bool)GetValue(ForceVerticalProperty); }
            set { SetValue(ForceVerticalProperty, value); }
        }

        /// <summary>
        /// Capping MaxSelected at 1 is what makes this multi-picker act as a radio group, so Values
        /// holds at most one entry and index 0 is the selection.
        /// </summary>
        readonly RadioMultiPicker _multiPicker = new RadioMultiPicker()
        {
            MaxSelected = 1,
            Values = new List<MultiValueModel>(),
        };

        /// <summary>
        /// Content
        /// </summary>
        /// <value>The content.</value>
        public override View Content
        {
            // Places the picker in the inherited contentFrame each time the content is read, so
            // the base layout returns with the picker inside it.
            get
            {
                contentFrame.Content = _multiPicker;
                return base.Content;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RadioSelectCell"/> class.
        /// </summary>
        public RadioSelectCell()
        {
            // Runs on every property change of the picker but reacts only to Values; an empty
            // Values clears both StringValue and Value to null.
            _multiPicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(RadioMultiPicker.Values))
                {
                    var count = _multiPicker.Values.Count();
                    StringValue = count > 0 ? _multiPicker.Values[0].StringValue : null;
                    Value = count > 0 ? _multiPicker.Values[0].IntValue : (int?)null;
                    // Marks the field as edited only when the selection itself changes, not when
                    // the cell is merely rebound.
                    SetLastEdited();
                }
            };
        }


        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Re-applies every setting from the new binding context so the picker reflects the
            // current record rather than the previous one the cell showed.
            SetValue();
            SetDefaultValue();
            SetNotches();
            SetForceVertical();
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

            // Value is re-applied after the options change because a value can only be selected
            // once a notch with that IntValue exists in the picker.
            if (propertyName == nameof(Notches))
            {
                SetNotches();
                SetValue();
            }

            if (propertyName == nameof(ForceVertical))
                SetForceVertical();
        }

        #endregion

        void SetValue()
        {
            // Skips the work when the picker already holds exactly that one value, so Value
            // written back from the picker's own change does not re-add the same notch.
            if (_multiPicker.Values.Count() != 1 || _multiPicker.Values[0].IntValue != Value)
            {
                // When no notch has a matching IntValue, nothing is added and the picker keeps
                // whatever it showed before; for example, with notches 1, 2 and 3, a Value of 2
                // selects notch 2, while a Value of 5 changes nothing.
                var notch = _multiPicker?.Notches?.FirstOrDefault(o => o.IntValue == Value);
                if (notch != null)
                    _multiPicker.AddValue(notch.GetMultiValueModel(), important: true);
            }
        }

        void SetDefaultValue()
        {
        }

        void SetNotches()
        {
            _multiPicker.Notches = Notches;
            // Raising IsEnabled routes through OnPropertyChanged into UpdateIsEnabled, so the
            // picker's enabled state is recomputed against the new list.
            OnPropertyChanged(nameof(IsEnabled));
        }

        void SetForceVertical()
        {
            if (ForceVertical)
            {
                _multiPicker.Orientation = WrapLayoutOrientation.Vertical;
            }
            else
            {
                _multiPicker.Orientation = WrapLayoutOrientation.VerticalWrap;
            }
        }

        /// <summary>
        /// Updates the enabled state of the input.
        /// </summary>
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();

            // The picker accepts input only when the list is non-null, has at least one notch, and
            // the cell is enabled; an empty list disables it even if IsEnabled is true.
            if (Notches == null)
                _multiPicker.IsEnabled = false;
            else
                _multiPicker.IsEnabled = Notches.Any() && IsEnabled;
        }
    }
}
