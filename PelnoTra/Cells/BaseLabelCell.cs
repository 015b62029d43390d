/*
 * Stacks a word-wrapping title label, the inherited alert frame and a content frame vertically,
 * giving subclasses a labelled slot for their own view. Title is copied into the label when it
 * changes and when the binding context changes. The stack is only built when Content is read, and
 * from then on the gap between rows follows the alert frame's visibility.
 */
using Xamarin.Forms;
using PelnoTra.Converters;
using System.Runtime.CompilerServices;

namespace PelnoTra.Cells
{
    public class BaseLabelCell : BaseCell
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName:           nameof(Title),
                returnType:             typeof(string),
                declaringType:          typeof(BaseLabelCell),
                defaultBindingMode:     BindingMode.OneWay);

        /// <summary>
        /// Stays null until Content is first read, which is why UpdateStacklayoutSpacing checks it
        /// before use.
        /// </summary>
        private StackLayout labelStackLayout;

        /// <summary>
        /// Subclasses fill this before calling base.Content, so the visibility binding set up there
        /// already sees their view.
        /// </summary>
        protected ContentView contentFrame;
        protected Label titleLabel;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Each read builds a new stack, repoints labelStackLayout at it and reapplies the binding
        /// below.
        /// </summary>
        public override View Content
        {
            get
            {
                // The binding's source is contentFrame itself, so its visibility is derived from
                // its own Content through ValueExistsConverter.
                contentFrame.SetBinding(IsVisibleProperty,
                    new Binding("Content", BindingMode.Default, new ValueExistsConverter(), null, null, contentFrame));

                labelStackLayout = new StackLayout {
                    Orientation = StackOrientation.Vertical
                };

                labelStackLayout.Children.Add(titleLabel);
                labelStackLayout.Children.Add(_alertFrame);
                labelStackLayout.Children.Add(contentFrame);
                UpdateStacklayoutSpacing();

                return labelStackLayout;
            }
        }

        public BaseLabelCell()
        {
            contentFrame = new ContentView
            {
                Margin = new Thickness(0, 8, 0, 0)
            };

            titleLabel = new Label {
                LineBreakMode = LineBreakMode.WordWrap
            };

            // Without this handler the spacing would stay at whatever suited the alert frame's
            // visibility when Content was read.
            _alertFrame.PropertyChanged += (sender, e) =>
            {
                if(e.PropertyName == nameof(IsVisible))
                    UpdateStacklayoutSpacing();
            };
        }

        void UpdateStacklayoutSpacing()
        {
            if(labelStackLayout == null)
                return;
            // For example, a visible alert frame gives 4 units between rows and a hidden one gives
            // 2.
            labelStackLayout.Spacing = _alertFrame.IsVisible
                ? 4
                : 2;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetTitle();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == "Title")
                SetTitle();
        }

        void SetTitle()
        {
            titleLabel.Text = Title;
        }
    }
}
