/*
 * Code-behind for a compiled XAML page built on EditablePage; it only loads its markup.
 */
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EquipmentNotePage : EditablePage {

		public EquipmentNotePage () {
			// Creates the controls declared in XAML, so named elements exist only after this call.
			InitializeComponent ();
		}
	}
}
