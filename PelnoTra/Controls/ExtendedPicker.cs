/*
 * Keeps four views of one choice consistent: the Items built from Notches, SelectedIndex, IntValue
 * and StringValue. IntValue leads, and any change to it recomputes SelectedIndex and StringValue.
 * A user's selection writes IntValue through the SelectedIndexChanged handler. The updatingItems
 * flag marks this control's own changes to Items and SelectedIndex, so that handler ignores them.
 * Title serves as the placeholder and is recomputed from DefaultValue, Notches and IsEnabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Picker over a list of notches: it lists each notch's DisplayValue and exposes the chosen
    /// notch as IntValue (two-way) and StringValue (its ReturnValue). With no value it shows the
    /// DefaultValue notch as the placeholder and adopts it on focus.
    /// </summary>
    public class ExtendedPicker : Picker
    {
        /// <summary>
        /// Order matters: item i and SelectedIndex i both refer to Notches[i].
        /// </summary>
        public static readonly BindableProperty NotchesProperty = BindableProperty.Create(
            propertyName: "Notches",
            returnType: typeof(List<NotchValue>),
            declaringType: typeof(ExtendedPicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public List<NotchValue> Notches
        {
            get { return (List<NotchValue>)GetValue(NotchesProperty); }
            set { SetValue(NotchesProperty, value); }
        }

        public static readonly BindableProperty IntValueProperty = BindableProperty.Create(
            propertyName: "IntValue",
            returnType: typeof(long?),
            declaringType: typeof(ExtendedPicker),
            defaultValue: default(long?),
            defaultBindingMode: BindingMode.TwoWay);

        public long? IntValue
        {
            get { return (long?)GetValue(IntValueProperty); }
            set { SetValue(IntValueProperty, value); }
        }

        /// <summary>
        /// OneWayToSource: the control computes this from IntValue and pushes it to the binding
        /// source, and nothing in the control reads it.
        /// </summary>
        public static readonly BindableProperty StringValueProperty = BindableProperty.Create(
            propertyName: "StringValue",
            returnType: typeof(string),
            declaringType: typeof(ExtendedPicker),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWayToSource);

        public string StringValue
        {
            get { return (string)GetValue(StringValueProperty); }
            set { SetValue(StringValueProperty, value); }
        }

        /// <summary>
        /// Compared against each notch's IntValue, so it names a notch by value, not by position.
        /// </summary>
        public static readonly BindableProperty DefaultValueProperty = BindableProperty.Create(
            propertyName: "DefaultValue",
            returnType: typeof(int?),
            declaringType: typeof(ExtendedPicker),
            defaultValue: default(int?),
            defaultBindingMode: BindingMode.OneWay);

        public int? DefaultValue
        {
            get { return (int?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(
            propertyName: "PlaceholderColor",
            returnType: typeof(Color),
            declaringType: typeof(ExtendedPicker),
            defaultValue: Color.Default,
            defaultBindingMode: BindingMode.OneWay);

        public Color PlaceholderColor
        {
            get { return (Color)GetValue(PlaceholderColorProperty); }
            set { SetValue(PlaceholderColorProperty, value); }
        }

        /// <summary>
        /// True while this control itself changes Items or SelectedIndex, so those changes are not
        /// taken as the user's choice.
        /// </summary>
        private bool updatingItems;

        public ExtendedPicker()
        {
            SelectedIndexChanged += (sender, e) =>
            {
                // Filling Items moves SelectedIndex; only a user's choice writes IntValue.
                if (updatingItems)
                    return;

                // Guards index -1 and an index beyond the list. In those cases IntValue is left
                // unchanged rather than cleared.
                var notch = SelectedIndex >= 0 && Notches != null && SelectedIndex < Notches.Count
                    ? Notches[SelectedIndex]
                    : null;
                if (notch != null)
                    IntValue = notch.IntValue;
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateItems();
            UpdatePlaceholder();
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Notches))
            {
                UpdateItems();
                UpdatePlaceholder();
            }

            if (propertyName == nameof(IntValue))
            {
                UpdateSelectedIndex();
                UpdateStringValue();
            }

            if (propertyName == nameof(DefaultValue) || propertyName == nameof(IsEnabled))
            {
                UpdatePlaceholder();
            }

            if (propertyName == nameof(PlaceholderColor))
            {
                // Title serves as the placeholder text, so PlaceholderColor is applied as
                // TitleColor.
                TitleColor = PlaceholderColor;
            }

            // Focusing an empty picker adopts the default notch, as the other extended inputs do.
            if (propertyName == "IsFocused" && IsFocused && IntValue == null && DefaultValue != null)
            {
                // Adopted only when some notch carries the default: DefaultValue 3 with notches
                // valued 1 and 2 leaves IntValue null. Setting IntValue re-enters this method,
                // which then updates SelectedIndex and StringValue.
                if (Notches != null && Notches.Any(n => n.IntValue == DefaultValue.Value))
                    IntValue = DefaultValue;
            }
        }

        private void UpdateItems()
        {
            // The same notches keep their items: refilling them while the user's choice is still
            // being set queues stale indexes, which would then write IntValue back.
            var items = Notches?.Select(n => n.DisplayValue ?? "").ToList() ?? new List<string>();
            // Equal text is enough to keep the items. New notches with the same display values but
            // different IntValues keep Items, yet selection and StringValue are still recomputed
            // below.
            if (!Items.SequenceEqual(items))
            {
                updatingItems = true;
                Items.Clear();
                foreach (var item in items)
                    Items.Add(item);
                updatingItems = false;
            }

            UpdateSelectedIndex();
            UpdateStringValue();
        }

        private void UpdateSelectedIndex()
        {
            var index = -1;
            // FindIndex yields -1 when no notch matches, clearing the selection. With duplicate
            // IntValues, the first notch wins.
            if (IntValue != null && Notches != null)
                index = Notches.FindIndex(n => n.IntValue == IntValue.Value);

            updatingItems = true;
            SelectedIndex = index;
            updatingItems = false;
        }

        private void UpdateStringValue()
        {
            // Null when IntValue is null, Notches is null or no notch matches; otherwise it is the
            // first matching notch's ReturnValue.
            StringValue = IntValue != null
                ? Notches?.FirstOrDefault(n => n.IntValue == IntValue.Value)?.ReturnValue
                : null;
        }

        /// <summary>
        /// A disabled picker shows no default, as in the other extended inputs.
        /// </summary>
        private void UpdatePlaceholder()
        {
            // Example: DefaultValue 2 with a notch valued 2 and displayed as "Medium" sets Title
            // to "Medium". With no such notch, Title is null.
            Title = IsEnabled && DefaultValue != null
                ? Notches?.FirstOrDefault(n => n.IntValue == DefaultValue.Value)?.DisplayValue
                : null;
        }
    }
}
