/*
 * Supplies a resource dictionary filled from its compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelnoTra.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DarkTheme : ResourceDictionary
	{
		public DarkTheme ()
		{
			InitializeComponent ();
		}
	}
}
