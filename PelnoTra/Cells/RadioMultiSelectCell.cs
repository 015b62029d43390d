/*
 * Uses a RadioMultiPicker as the cell's input and copies the selected list between the picker and
 * the two-way Values list in both directions. Picker changes are copied up by the handler attached
 * in the constructor, while changes to Values, Notches or ForceVertical, and each new binding
 * context, are pushed down by the Set helpers. Both directions compare lists by reference, which
 * stops the exchange once the two sides hold the same list. The picker is enabled only while
 * notches exist and the cell itself is enabled.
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
    /// Radio Multi Select cell: the multi-choice counterpart of RadioSelectCell. Any number of
    /// notches may be chosen, and the chosen ones are copied both ways with Values.
    /// </summary>
    public class RadioMultiSelectCell : BaseLabelCell
    {
        #region Properties

        /// <summary>
        /// Two-way with a null default; SetValues hands the picker an empty list instead whenever
        /// this is null.
        /// </summary>
        public static readonly BindableProperty ValuesProperty =
            BindableProperty.Create(nameof(Values), typeof(List<MultiValueModel>), typeof(RadioMultiSelectCell),
                                    default(List<MultiValueModel>), BindingMode.TwoWay);

        public List<MultiValueModel> Values
        {
            get { return (List<MultiValueModel>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// The default list is a single instance created when the property is registered, so it is
        /// shared by every cell that never assigns Notches.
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
        /// MaxSelected = 0 leaves the number of choices open.
        /// </summary>
        readonly RadioMultiPicker _multiPicker = new RadioMultiPicker()
        {
            MaxSelected = 0,
            Values = new List<MultiValueModel>(),
        };

        /// <summary>
        /// Content
        /// </summary>
        /// <value>The content.</value>
        public override View Content
        {
            get
            {
                // Each read places the picker in the base cell's frame before returning the base
                // content.
                contentFrame.Content = _multiPicker;
                return base.Content;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RadioMultiSelectCell"/> class.
        /// </summary>
        public RadioMultiSelectCell()
        {
            // Every change to the picker's selection is copied back to Values, then stamped as an
            // edit.
            _multiPicker.PropertyChanged += (sender, e) =>
            {
                // The lists are compared by reference, so only a different list instance is copied
                // up; an in-place change to the same list does not pass this check.
                if (e.PropertyName == nameof(RadioMultiPicker.Values) && _multiPicker.Values != Values)
                {
                    Values = _multiPicker.Values;
                    SetLastEdited();
                }
            };
        }

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Notches go first, and SetNotches also recomputes the picker's enabled state before
            // the selection and layout are applied.
            SetNotches();
            SetValues();
            SetForceVertical();
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Values))
                SetValues();

            if (propertyName == nameof(Notches))
                SetNotches();

            if (propertyName == nameof(ForceVertical))
                SetForceVertical();
        }

        #endregion

        void SetValues()
        {
            // Same reference check as the constructor's handler: once picker and cell share one
            // list, a Values change echoed back here does nothing. A null Values gives the picker
            // a fresh empty list.
            if (_multiPicker.Values != Values)
                _multiPicker.Values = Values ?? new List<MultiValueModel>();
        }

        void SetNotches()
        {
            _multiPicker.Notches = Notches;
            // The picker's enabled state depends on Notches, so it is recomputed whenever they
            // change.
            UpdateIsEnabled();
        }

        void SetForceVertical()
        {
            // True selects the Vertical orientation and false VerticalWrap; this cell sets no
            // other orientation.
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

            // Null or empty Notches disables the picker even when the cell is enabled; with three
            // notches the picker simply follows IsEnabled.
            if (Notches == null)
                _multiPicker.IsEnabled = false;
            else
                _multiPicker.IsEnabled = Notches.Any() && IsEnabled;
        }
    }
}
