/*
 * Page code-behind that runs the bound view model's UpdateServiceLogTypeCommand whenever an
 * ExtendedPicker loses focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

using PelnoTra.Models;
using PelnoTra.ViewModels;
using PelnoTra.Controls;

namespace PelnoTra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceLogPage : EditablePage
	{
		private ServiceLogPage self;
		private ExtendedEditor TextValueEditor;

		public ServiceLogPage () : base()
		{
			InitializeComponent();
		}

		private void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var picker = sender as ExtendedPicker;
			// Only the change to IsFocused with the picker now unfocused counts; other senders and
			// property changes are ignored.
			if (picker != null && e.PropertyName == nameof(picker.IsFocused) && !picker.IsFocused)
			{
				var viewModel = BindingContext as ServiceLogPageViewModel;
				// A BindingContext of another type skips the update, as does a command whose
				// CanExecute returns false.
				if (viewModel != null && viewModel.UpdateServiceLogTypeCommand.CanExecute(null))
				{
					viewModel.UpdateServiceLogTypeCommand.Execute(null);
				}
			}
		}
	}
}
