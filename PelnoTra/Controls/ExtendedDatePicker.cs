/*
 * Date picker that can hold no date: NullableDate is the bound value, and the base Date mirrors it
 * for display. OnPropertyChanged copies NullableDate into Date and Date back into NullableDate,
 * and because each copy stops once the values match, the pair settles after one round. While
 * NullableDate is null, Date is filled from DefaultDate or the current time so the control has
 * something to show. Focusing an empty picker commits that same seed as the real value.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    public class ExtendedDatePicker : DatePicker
    {
        /// <summary>
        /// Two-way by default, so a bound model sees both the date the user picks and the seed set
        /// on focus.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(
            propertyName: "NullableDate",
            returnType: typeof(DateTime?),
            declaringType: typeof(ExtendedDatePicker),
            defaultValue: default(DateTime?),
            defaultBindingMode: BindingMode.TwoWay);

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        /// <summary>
        /// Fallback used to fill Date and to build placeholder text; it becomes NullableDate only
        /// in the focus branch of OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty DefaultDateProperty = BindableProperty.Create(
            propertyName: "DefaultDate",
            returnType: typeof(DateTime?),
            declaringType: typeof(ExtendedDatePicker),
            defaultValue: default(DateTime?),
            defaultBindingMode: BindingMode.TwoWay);

        public DateTime? DefaultDate
        {
            get { return (DateTime?)GetValue(DefaultDateProperty); }
            set { SetValue(DefaultDateProperty, value); }
        }

        public static readonly BindableProperty XAlignProperty = BindableProperty.Create(
            propertyName: "XAlign",
            returnType: typeof(TextAlignment),
            declaringType: typeof(ExtendedDatePicker),
            defaultValue: TextAlignment.Start,
            defaultBindingMode: BindingMode.OneWay);

        public TextAlignment XAlign
        {
            get { return (TextAlignment)GetValue(XAlignProperty); }
            set { SetValue(XAlignProperty, value); }
        }

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(
            propertyName: "HasBorder",
            returnType: typeof(bool),
            declaringType: typeof(ExtendedDatePicker),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay);

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(
            propertyName: "PlaceholderTextColor",
            returnType: typeof(Color),
            declaringType: typeof(ExtendedDatePicker),
            defaultValue: Color.Default,
            defaultBindingMode: BindingMode.OneWay);

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        /// <summary>
        /// A new binding context may bring a new NullableDate, so it is pushed into Date first; the
        /// placeholder fill then runs only if NullableDate is still null.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateNullableDate();
            UpdatePlaceholder();
        }

        /// <summary>
        /// Returns DefaultDate formatted with the current culture's short date pattern, or a single
        /// space when DefaultDate is null.
        /// </summary>
        public string GetPlaceholderText()
        {
            
            if (DefaultDate != null)
            {

                return DefaultDate.Value.Date.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }
            else
            {
                return " ";
            }
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == DefaultDateProperty.PropertyName)
            {
                UpdatePlaceholder();
            }

            // First focus on an empty picker commits a seed: DefaultDate if set, otherwise
            // DateTime.Now including its time of day.
            if (propertyName == "IsFocused" && IsFocused)
            {
                if (NullableDate == null)
                {
                    if (DefaultDate != null)
                    {
                        NullableDate = DefaultDate.Value;
                    }
                    else
                    {
                        NullableDate = DateTime.Now;
                    }

                    // Raising the Date change by hand runs the Date branch below even when Date
                    // already held the seed, in which case setting it raised nothing.
                    OnPropertyChanged(DateProperty.PropertyName);
                }
            }

            // Each user pick lands in Date and is copied into NullableDate here; that copy writes
            // the same value back to Date, so no further change follows.
            if (propertyName == DateProperty.PropertyName)
            {
                NullableDate = Date;
            }

            if (propertyName == NullableDateProperty.PropertyName)
            {
                UpdateNullableDate();
            }
        }

        private void UpdateNullableDate()
        {
            if (NullableDate != null)
            {
                Date = NullableDate.Value;
            }
        }

        /// <summary>
        /// Fills Date while NullableDate is null so the picker shows DefaultDate or today rather
        /// than an earlier value.
        /// </summary>
        private void UpdatePlaceholder()
        {
            if (NullableDate == null)
            {
                // Temporarily set date so the control will show placeholder
                var savedNullableDate = NullableDate;
                if (DefaultDate != null)
                {
                    Date = DefaultDate.Value;
                }
                else
                {
                    Date = DateTime.Now;
                }
                // Setting Date above can raise the Date change, which copies it into NullableDate;
                // restoring the saved null keeps the picker empty.
                NullableDate = savedNullableDate;
            }
        }
    }
}
