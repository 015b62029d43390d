using System.Windows.Input;

namespace PelnoTra.Models
{
    /// <summary>
    /// One entry of the master menu: its text and what tapping it runs.
    /// </summary>
    public class NavigationCellViewModel : PropertyChangedModel
    {
        private string _text;
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value, nameof(Text)); }
        }

        private ICommand _navigateCommand;
        public ICommand NavigateCommand
        {
            get { return _navigateCommand; }
            set { SetProperty(ref _navigateCommand, value, nameof(NavigateCommand)); }
        }
    }
}
