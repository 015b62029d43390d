/*
 * Shows one reading as a bordered box holding a label and two numeric entries, a main value and a
 * detail value, and keeps the view's bindable properties in step with those child controls. Each
 * property change reaches OnPropertyChanged, which hands it to the matching Set method that copies
 * the value into the child. A binding-context change replays every Set method at once. Edits typed
 * into either entry travel the other way, through PropertyChanged handlers set up in the
 * constructor, so the two-way Value and DetailValue bindings receive user input.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    public class ServiceLogReadingView : ContentView
    {
        /// <summary>
        /// One-way: the title only flows from the binding source into the view, and the null
        /// default leaves the label empty until a value is bound.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ServiceLogReadingView), null, BindingMode.OneWay);
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Runs on each Title change and again on every binding-context change.
        /// </summary>
        void SetTitle()
        {
            readingTypeLabel.Text = Title;
        }

        public static readonly BindableProperty ValuePromptProperty = BindableProperty.Create(nameof(ValuePrompt), typeof(string), typeof(ServiceLogReadingView), null, BindingMode.OneWay);
        public string ValuePrompt
        {
            get => (string)GetValue(ValuePromptProperty);
            set => SetValue(ValuePromptProperty, value);
        }

        void SetValuePrompt()
        {
            valueEntry.Prompt = ValuePrompt;
        }

        /// <summary>
        /// Two-way, so a number typed into the main entry and relayed by the constructor's handler
        /// is written back to the bound source; null means no reading.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(ServiceLogReadingView), null, BindingMode.TwoWay);
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Overload with no parameters beside BindableObject.SetValue(BindableProperty, object);
        /// the property setters pass two arguments, so they still reach the base method and not
        /// this one.
        /// </summary>
        void SetValue()
        {
            valueEntry.Value = Value;
        }

        public static readonly BindableProperty ValueSuffixProperty = BindableProperty.Create(nameof(ValueSuffix), typeof(string), typeof(ServiceLogReadingView), null, BindingMode.OneWay);
        public string ValueSuffix
        {
            get => (string)GetValue(ValueSuffixProperty);
            set => SetValue(ValueSuffixProperty, value);
        }

        void SetValueSuffix()
        {
            valueEntry.Suffix = ValueSuffix;
        }

        /// <summary>
        /// Defaults to false, so the main entry starts hidden unless a value is present or this
        /// flag is set.
        /// </summary>
        public static readonly BindableProperty ValueIsVisibleProperty = BindableProperty.Create(nameof(ValueIsVisible), typeof(bool), typeof(ServiceLogReadingView), false, BindingMode.OneWay);
        public bool ValueIsVisible
        {
            get => (bool)GetValue(ValueIsVisibleProperty);
            set => SetValue(ValueIsVisibleProperty, value);
        }

        /// <summary>
        /// A present value overrides the flag: with Value 12.5 and ValueIsVisible false the entry
        /// is shown, while with Value null it shows only when ValueIsVisible is true. Because the
        /// result also depends on Value, OnPropertyChanged reruns this whenever Value changes.
        /// </summary>
        void SetValueIsVisible()
        {
            if (Value.HasValue)
                valueEntry.IsVisible = true;
            else
                valueEntry.IsVisible = ValueIsVisible;
        }

        public static readonly BindableProperty ValueIsEnabledProperty = BindableProperty.Create(nameof(ValueIsEnabled), typeof(bool), typeof(ServiceLogReadingView), false, BindingMode.OneWay);
        public bool ValueIsEnabled
        {
            get => (bool)GetValue(ValueIsEnabledProperty);
            set => SetValue(ValueIsEnabledProperty, value);
        }

        void SetValueIsEnabled()
        {
            valueEntry.IsEnabled = ValueIsEnabled;
        }


        public static readonly BindableProperty DetailValuePromptProperty = BindableProperty.Create(nameof(DetailValuePrompt), typeof(string), typeof(ServiceLogReadingView), null, BindingMode.OneWay);
        public string DetailValuePrompt
        {
            get => (string)GetValue(DetailValuePromptProperty);
            set => SetValue(DetailValuePromptProperty, value);
        }

        void SetDetailValuePrompt()
        {
            detailValueEntry.Prompt = DetailValuePrompt;
        }

        /// <summary>
        /// Two-way like Value, carrying the detail entry's input back to the source; null means no
        /// detail reading.
        /// </summary>
        public static readonly BindableProperty DetailValueProperty = BindableProperty.Create(nameof(DetailValue), typeof(double?), typeof(ServiceLogReadingView), null, BindingMode.TwoWay);
        public double? DetailValue
        {
            get => (double?)GetValue(DetailValueProperty);
            set => SetValue(DetailValueProperty, value);
        }

        void SetDetailValue()
        {
            detailValueEntry.Value = DetailValue;
        }

        public static readonly BindableProperty DetailValueSuffixProperty = BindableProperty.Create(nameof(DetailValueSuffix), typeof(string), typeof(ServiceLogReadingView), null, BindingMode.OneWay);
        public string DetailValueSuffix
        {
            get => (string)GetValue(DetailValueSuffixProperty);
            set => SetValue(DetailValueSuffixProperty, value);
        }

        void SetDetailValueSuffix()
        {
            detailValueEntry.Suffix = DetailValueSuffix;
        }

        public static readonly BindableProperty DetailValueIsVisibleProperty = BindableProperty.Create(nameof(DetailValueIsVisible), typeof(bool), typeof(ServiceLogReadingView), false, BindingMode.OneWay);
        public bool DetailValueIsVisible
        {
            get => (bool)GetValue(DetailValueIsVisibleProperty);
            set => SetValue(DetailValueIsVisibleProperty, value);
        }

        /// <summary>
        /// Same rule as SetValueIsVisible, applied to the detail entry: a non-null DetailValue
        /// keeps it visible whatever DetailValueIsVisible says.
        /// </summary>
        void SetDetailValueIsVisible()
        {
            if (DetailValue.HasValue)
                detailValueEntry.IsVisible = true;
            else
                detailValueEntry.IsVisible = DetailValueIsVisible;
        }

        public static readonly BindableProperty DetailValueIsEnabledProperty = BindableProperty.Create(nameof(DetailValueIsEnabled), typeof(bool), typeof(ServiceLogReadingView), false, BindingMode.OneWay);
        public bool DetailValueIsEnabled
        {
            get => (bool)GetValue(DetailValueIsEnabledProperty);
            set => SetValue(DetailValueIsEnabledProperty, value);
        }

        void SetDetailValueIsEnabled()
        {
            detailValueEntry.IsEnabled = DetailValueIsEnabled;
        }


        /// <summary>
        /// Built once in the constructor. The Set methods write into these fields, so they must
        /// exist before any property change is handled.
        /// </summary>
        Label readingTypeLabel;
        ReadingValueEntry valueEntry;
        ReadingValueEntry detailValueEntry;

        /// <summary>
        /// Receives the name of each changed property, both from the base class and from the direct
        /// calls below. The base runs first so PropertyChanged is raised before the matching child
        /// is updated. A name with no branch changes nothing here.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Title))
            {
                SetTitle();
            }
            else if (propertyName == nameof(ValuePrompt))
            {
                SetValuePrompt();
            }
            else if (propertyName == nameof(Value))
            {
                SetValue();
                // Visibility depends on whether Value is null, so re-entering this method under
                // the ValueIsVisible name re-evaluates the entry's visibility and also raises
                // PropertyChanged for ValueIsVisible.
                OnPropertyChanged(nameof(ValueIsVisible));
            }
            else if (propertyName == nameof(ValueSuffix))
            {
                SetValueSuffix();
            }
            else if (propertyName == nameof(ValueIsVisible))
            {
                SetValueIsVisible();
            }
            else if (propertyName == nameof(ValueIsEnabled))
            {
                SetValueIsEnabled();
            }
            else if (propertyName == nameof(DetailValuePrompt))
            {
                SetDetailValuePrompt();
            }
            else if (propertyName == nameof(DetailValue))
            {
                SetDetailValue();
                // Same re-evaluation for the detail entry after DetailValue changes.
                OnPropertyChanged(nameof(DetailValueIsVisible));
            }
            else if (propertyName == nameof(DetailValueSuffix))
            {
                SetDetailValueSuffix();
            }
            else if (propertyName == nameof(DetailValueIsVisible))
            {
                SetDetailValueIsVisible();
            }
            else if (propertyName == nameof(DetailValueIsEnabled))
            {
                SetDetailValueIsEnabled();
            }
        }

        /// <summary>
        /// Pushes every property into the children in one pass, so the controls match the current
        /// property values after the context is swapped without waiting for a separate change
        /// notice for each property.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            SetTitle();
            SetValuePrompt();
            SetValue();
            SetValueSuffix();
            SetValueIsVisible();
            SetValueIsEnabled();
            SetDetailValuePrompt();
            SetDetailValue();
            SetDetailValueSuffix();
            SetDetailValueIsVisible();
            SetDetailValueIsEnabled();
        }

        public ServiceLogReadingView()
        {
            readingTypeLabel = new Label();

            valueEntry = new ReadingValueEntry();
            // Carries user edits back. When the entry reports a change named Value, its number is
            // copied into the view's Value, which runs OnPropertyChanged and SetValue and writes
            // the same number back into the entry. Here nameof(Value) yields the string Value,
            // which is the name under which the entry reports its own number.
            valueEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Value))
                    Value = ((ReadingValueEntry)sender).Value;
            };
            detailValueEntry = new ReadingValueEntry();
            // Same relay for the detail entry, which also reports its number under the name Value
            // but feeds DetailValue.
            detailValueEntry.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Value))
                    DetailValue = ((ReadingValueEntry)sender).Value;
            };

            StackLayout readingsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                            readingTypeLabel,
                            valueEntry,
                            detailValueEntry
                }
            };

            // Wraps the stack in a flat, square-cornered frame with 8 units of padding on every
            // side.
            Frame border = new Frame
            {
                Content = readingsLayout,
                Padding = 8,
                HasShadow = false,
                CornerRadius = 0
            };
            // Border color comes from the resource key SmokyWhite as a dynamic resource, so it
            // follows later changes to that resource instead of being read once.
            border.SetDynamicResource(Frame.BorderColorProperty, "SmokyWhite");

            Content = border;
        }
    }
}
