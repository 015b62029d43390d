/*
 * Hosts swappable page content and sends the back button to the bound EditablePageViewModel's
 * BackCommand, falling back to default handling for any other binding context. Changes to that
 * command are re-announced as BackOverride changes.
 */
using System.Windows.Input;
using PelnoTra.Interfaces;
using PelnoTra.CustomViews;
using PelnoTra.ViewModels;
using Xamarin.Forms;

namespace PelnoTra.Views
{
    public partial class EditablePage : QuipContentPage, IBackOverride
    {
        /// <summary>
        /// Reads and writes the content of the XAML element _pageContent, so the inner body can be
        /// replaced without touching the surrounding layout.
        /// </summary>
        public View PageContent { get => _pageContent.Content; set => _pageContent.Content = value; }

        public EditablePage()
        {
            InitializeComponent();
        }

        public ICommand BackOverride
        {
            get
            {
                var viewModel = BindingContext as EditablePageViewModel;
                return viewModel != null ? viewModel.BackCommand : null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var backOverride = BackOverride;
            if (backOverride != null)
            {
                if (backOverride.CanExecute(true))
                    backOverride.Execute(true);

                // Returns true even when CanExecute is false, so the press is consumed and the
                // page stays.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as EditablePageViewModel;
            if (viewModel != null)
            {
                // Any binding to BackOverride learns of a new BackCommand through this forwarded
                // notification.
                viewModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(EditablePageViewModel.BackCommand))
                        OnPropertyChanged(nameof(BackOverride));
                };

                // Raised at once, since BackOverride now resolves against the new view model.
                OnPropertyChanged(nameof(BackOverride));
            }
        }
    }
}
