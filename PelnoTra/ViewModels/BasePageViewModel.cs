using PelnoTra.Models;

namespace PelnoTra.ViewModels
{
    /// <summary>
    /// Base of every view model: PropertyChanged, OnPropertyChanged and the equality-checked
    /// SetProperty come from BaseViewModelTemp, which holds the same three members.
    /// </summary>
    public class BasePageViewModel : BaseViewModelTemp
    {
    }
}
