/*
 * Shows the group that is set as its BindingContext, and offers an add action for it. Update reads
 * Title, Subtitle and AddURL when the view is built and again at each binding context change, and
 * only then. A click goes to Add, which uses the group's AddCommand when it has one and otherwise
 * searches up the parent chain for the list page's view model.
 */
using System;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;

namespace PelnoTra.CustomViews
{
    /// <summary>
    /// Header of a list group (a DynamicEntityGroup): its Title and Subtitle, and a "+" button
    /// while the group has an AddURL. The button runs the group's AddCommand when it has one,
    /// otherwise the list page's view model opens the URL.
    /// </summary>
    public class HeaderView : ContentView
    {
        private readonly Label titleLabel;
        private readonly Label subtitleLabel;
        private readonly Button addButton;

        public HeaderView()
        {
            titleLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            subtitleLabel = new Label { FontSize = 12, TextColor = Color.Gray, LineBreakMode = LineBreakMode.WordWrap };
            // A transparent, fixed-width "+" so that the labels keep the rest of the row.
            addButton = new Button
            {
                Text = "+",
                FontSize = 20,
                WidthRequest = 44,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // Add is awaited inside the event handler, because the navigation path is
            // asynchronous.
            addButton.Clicked += async (sender, e) => await Add();

            var labels = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { titleLabel, subtitleLabel }
            };

            Padding = new Thickness(16, 4, 8, 4);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { labels, addButton }
            };

            // There is no binding context yet, so the labels start empty and the button starts
            // hidden.
            Update();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Update();
        }

        private void Update()
        {
            // A context of another type counts as no group: the text is cleared and the button is
            // hidden.
            var group = BindingContext as DynamicEntityGroup;

            titleLabel.Text = group?.Title;
            subtitleLabel.Text = group?.Subtitle;
            subtitleLabel.IsVisible = !string.IsNullOrEmpty(group?.Subtitle);
            addButton.IsVisible = !string.IsNullOrEmpty(group?.AddURL);
        }

        private async System.Threading.Tasks.Task Add()
        {
            var group = BindingContext as DynamicEntityGroup;
            // The button's visibility was set at the last binding context change, so the URL is
            // checked again when the click happens.
            if (string.IsNullOrEmpty(group?.AddURL))
                return;

            if (group.AddCommand != null)
            {
                // AddURL is the command parameter for both calls. A command that refuses stops the
                // click here; the code does not fall back to the view model.
                if (group.AddCommand.CanExecute(group.AddURL))
                    group.AddCommand.Execute(group.AddURL);
                return;
            }

            // The list that holds this header is bound to the page's view model.
            Element element = Parent;
            // For example, the search goes from the header up through the list to the page, and
            // stops at the first element bound to a DynamicListPageViewModel.
            while (element != null && !(element.BindingContext is DynamicListPageViewModel))
                element = element.Parent;

            // If no ancestor has that view model, the click does nothing.
            if (element?.BindingContext is DynamicListPageViewModel viewModel)
                await viewModel.NavigateToUrl(group.AddURL);
        }
    }
}
