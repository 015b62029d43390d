/*
 * Shows a form as a list whose row templates FormPageDataTemplateSelector picks by form element
 * type, with rows bound to the view model's FormElements. A "ScrollToElement" message carrying
 * FormResponseData scrolls the list to that item, and tapping a row only clears the selection.
 */
using System;
using PelnoTra.Cells;
using PelnoTra.CustomViews;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;

namespace PelnoTra.Views 
{
	public partial class FormPage : EditablePage
	{
		FormPageDataTemplateSelector templateSelector;
		public FormPage()
		{
			InitializeComponent();

			// BindingContext may still be null here, so OnBindingContextChanged hands the selector
			// the view model again later.
			templateSelector = new FormPageDataTemplateSelector(BindingContext as FormPageViewModel);
			templateSelector.pageViewModel = BindingContext as FormPageViewModel;
			formListView.ItemTemplate = templateSelector; // pick template based on form element type.
			formListView.SetBinding(ListView.ItemsSourceProperty, "FormElements");

			MessagingCenter.Subscribe<FormResponseData>(this, "ScrollToElement", (formResponseData) =>
			{
				if (this == null)
				{
					MessagingCenter.Unsubscribe<FormResponseData>(this, "ScrollToElement");
					return;
				}
				formListView?.ScrollTo(formResponseData, position: ScrollToPosition.MakeVisible, animated: true);
			});
		}

		void ListViewItemSelected(object sender, EventArgs args)
		{
			// Clearing SelectedItem below raises this handler again with null, and this check ends
			// that second call.
			if (formListView.SelectedItem == null)
			{
				return;
			}
			formListView.SelectedItem = null;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			templateSelector.pageViewModel = BindingContext as FormPageViewModel;
		}
	}
}
