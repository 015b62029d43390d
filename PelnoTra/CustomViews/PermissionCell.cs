using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// SplitTextCell for one permission: the state on the right is drawn in SecondaryTextColor.
    /// </summary>
    public class PermissionCell : SplitTextCell
    {
        public static readonly BindableProperty SecondaryTextColorProperty = BindableProperty.Create(nameof(SecondaryTextColor),
                                                             typeof(Color),
                                                             typeof(PermissionCell),
                                                             defaultValue: Color.Default,
                                                             propertyChanged: (bindable, oldValue, newValue) => ((PermissionCell)bindable).SetSecondaryTextColor());
        public Color SecondaryTextColor
        {
            get => (Color)GetValue(SecondaryTextColorProperty);
            set => SetValue(SecondaryTextColorProperty, value);
        }

        public PermissionCell()
        {
            SetSecondaryTextColor();
        }

        /// <summary>
        /// The right-hand label is the last one in the row that SplitTextCell.xaml builds.
        /// </summary>
        void SetSecondaryTextColor()
        {
            if ((View as ContentView)?.Content is StackLayout row && row.Children.Count > 0 && row.Children[row.Children.Count - 1] is Label secondaryLabel)
                secondaryLabel.TextColor = SecondaryTextColor;
        }
    }
}
