using System;
using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Entry whose nullable double Value is bound separately from Text; ValueChanged is raised
    /// after every change of Value.
    /// </summary>
    public class DecimalEntry : Entry
    {
        public event EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            // The handler is read into a local once, so an unsubscribe between the null check and
            // the call cannot make it null.
            var tempHandler = ValueChanged;
            if (tempHandler != null)
                tempHandler.Invoke(this, new EventArgs());
        }

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName: nameof(Value),
                returnType: typeof(double?),
                declaringType: typeof(DecimalEntry),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => {
                    var instance = (DecimalEntry)bindable;

                    // Text that fails to parse becomes 0.0; double.Parse reads it in the current
                    // culture.
                    var property = 0.0;
                    var text = newValue as string;
                    if (text != null)
                    {
                        try
                        {
                            property = double.Parse(text);
                        }
                        catch
                        {
                            property = 0.0;
                        }
                    }
                    var nullable = newValue as double?;
                    if (nullable.HasValue)
                        property = nullable.Value;

                    instance.Value = property;

                    instance.OnValueChanged();
                });
        public double? Value {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
