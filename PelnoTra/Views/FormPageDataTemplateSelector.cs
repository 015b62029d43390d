/*
 * Chooses the cell layout that the form page's list uses for each form response row, keyed on the
 * row's form element type. The constructor builds one DataTemplate per cell class up front.
 * OnSelectTemplate then attaches the page view model to the row, records which element types it
 * has met, and returns the shared template for that type, or the error template when it can't map
 * the row. The static helpers below are called from the cell classes' constructors when a template
 * is realised. They wire each cell's bindable properties to paths on the row, so those paths only
 * resolve when the row is a FormResponseData with a FormElement.
 */
using System;
using System.Collections.Generic;
using PelnoTra.Cells;
using PelnoTra.Converters;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.Views
{
	/// <summary>
	/// Because this subclasses the Xamarin.Forms DataTemplateSelector, the list calls
	/// OnSelectTemplate for each item instead of using one fixed ItemTemplate.
	/// </summary>
	class FormPageDataTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Handed to every row in OnSelectTemplate as its ParentViewModel. It is a public,
		/// non-readonly field, so replacing it only affects rows selected after the change, not
		/// rows already handled.
		/// </summary>
		public ViewModels.FormPageViewModel pageViewModel;
		/// <summary>
		/// Rises only together with an add to elementsAdded, so it always equals
		/// elementsAdded.Count. For example, rows of type Title, Yes_No, Title leave it at 2.
		/// </summary>
		private int numberOfElementsImplemented = 0;

		/// <summary>
		/// Holds the distinct formElementTypeID values met in OnSelectTemplate, in first-seen
		/// order. Contains is a linear scan, but the Contains check keeps duplicates out, so the
		/// list holds one entry per distinct type however often the form is re-polled.
		/// </summary>
		private List<FormElementType> elementsAdded = new List<FormElementType>();

		//Each template pass the ActualCell (which links the FormDataView as a property), the ActualCell's constructors (which has bindings), then return it to the page and set the layout
		private readonly DataTemplate TitleHeadingDataTemplate;
		private readonly DataTemplate SubtitleHeadingDataTemplate;
		private readonly DataTemplate ImageDataTemplate;
		private readonly DataTemplate InlineImageDataTemplate;
		private readonly DataTemplate EmbeddedFileRecordDataTemplate;
		private readonly DataTemplate ExternalURLDataTemplate;
		private readonly DataTemplate Heading1DataTemplate;
		private readonly DataTemplate Heading2DataTemplate;
		private readonly DataTemplate Heading3DataTemplate;

		private readonly DataTemplate CommentDataTemplate;
		private readonly DataTemplate DisclaimerDataTemplate;
		private readonly DataTemplate FootnoteDataTemplate;
		private readonly DataTemplate TermsAndConditionsDataTemplate;

		private readonly DataTemplate TextAreaDataTemplate;
		private readonly DataTemplate TextFieldDataTemplate;
		private readonly DataTemplate NumericFieldDataTemplate;
		private readonly DataTemplate DecimalFieldDataTemplate;

		private readonly DataTemplate PhotoFieldDataTemplate;
		private readonly DataTemplate SignatureFieldDataTemplate;
		private readonly DataTemplate DateFieldDataTemplate;
		private readonly DataTemplate TimeFieldDataTemplate;

		private readonly DataTemplate Yes_NoQuestionDataTemplate;
		private readonly DataTemplate No_YesQuestionDataTemplate;
		private readonly DataTemplate Pass_FailQuestionDataTemplate;
		private readonly DataTemplate Checked_NotCheckedQuestionDataTemplate;
		private readonly DataTemplate Done_NotDoneQuestionDataTemplate;
		private readonly DataTemplate Completed_NotCompletedQuestionDataTemplate;
		private readonly DataTemplate Acceptable_UnacceptableQuestionDataTemplate;
		private readonly DataTemplate CustomBinaryQuestionDataTemplate;
		private readonly DataTemplate Ticked_UntickedQuestionDataTemplate;

		private readonly DataTemplate SliderFieldDataTemplate;

		private readonly DataTemplate SelectFieldDataTemplate;
		private readonly DataTemplate RadioSelectDataTemplate;
		private readonly DataTemplate RadioMultiSelectDataTemplate;

		/// <summary>
		/// Returned for anything the selector can't map: a non-FormResponseData item, a row with no
		/// FormElement, or a type ID without a case in the switch. It realises DefaultActualCell.
		/// </summary>
		private readonly DataTemplate ErrorDataTemplate;

		/// <summary>
		/// Every template is built once here and kept in a readonly field, so OnSelectTemplate
		/// hands back the same instance for the same type each time. The list can then recognise
		/// rows sharing a template as the same kind of cell. A DataTemplate made from a type
		/// creates a new instance of that ActualCell class each time its content is created, which
		/// runs that class's constructor and its binding setup.
		/// </summary>
		public FormPageDataTemplateSelector(ViewModels.FormPageViewModel pageViewModel)
		{
			this.pageViewModel = pageViewModel;
			TitleHeadingDataTemplate = new DataTemplate(typeof(TitleHeadingActualCell));
			SubtitleHeadingDataTemplate = new DataTemplate(typeof(SubtitleHeadingActualCell));

			ImageDataTemplate = new DataTemplate(typeof(ImageActualCell));
			InlineImageDataTemplate = new DataTemplate(typeof(InlineImageActualCell));
			EmbeddedFileRecordDataTemplate = new DataTemplate(typeof(EmbeddedFileRecordActualCell));
			ExternalURLDataTemplate = new DataTemplate(typeof(ExternalURLActualCell));

			Heading1DataTemplate = new DataTemplate(typeof(Heading1ActualCell));
			Heading2DataTemplate = new DataTemplate(typeof(Heading2ActualCell));
			Heading3DataTemplate = new DataTemplate(typeof(Heading3ActualCell));
			CommentDataTemplate = new DataTemplate(typeof(CommentActualCell));

			DisclaimerDataTemplate = new DataTemplate(typeof(DisclaimerActualCell));
			FootnoteDataTemplate = new DataTemplate(typeof(FootnoteActualCell));
			TermsAndConditionsDataTemplate = new DataTemplate(typeof(TermsAndConditionsActualCell));

			TextAreaDataTemplate = new DataTemplate(typeof(TextAreaActualCell));
			TextFieldDataTemplate = new DataTemplate(typeof(TextFieldActualCell));
			NumericFieldDataTemplate = new DataTemplate(typeof(NumericFieldActualCell));
			DecimalFieldDataTemplate = new DataTemplate(typeof(DecimalFieldActualCell));

			PhotoFieldDataTemplate = new DataTemplate(typeof(PhotoFieldActualCell));
			SignatureFieldDataTemplate = new DataTemplate(typeof(SignatureFieldActualCell));
			DateFieldDataTemplate = new DataTemplate(typeof(DateFieldActualCell));
			TimeFieldDataTemplate = new DataTemplate(typeof(TimeFieldActualCell));

			Yes_NoQuestionDataTemplate = new DataTemplate(typeof(Yes_NoQuestionActualCell));
			No_YesQuestionDataTemplate = new DataTemplate(typeof(No_YesQuestionActualCell));
			Pass_FailQuestionDataTemplate = new DataTemplate(typeof(Pass_FailQuestionActualCell));
			Checked_NotCheckedQuestionDataTemplate = new DataTemplate(typeof(Checked_NotCheckedQuestionActualCell));
			Done_NotDoneQuestionDataTemplate = new DataTemplate(typeof(Done_NotDoneQuestionActualCell));
			Completed_NotCompletedQuestionDataTemplate = new DataTemplate(typeof(Completed_NotCompletedQuestionActualCell));
			Acceptable_UnacceptableQuestionDataTemplate = new DataTemplate(typeof(Acceptable_UnacceptableQuestionActualCell));
			Ticked_UntickedQuestionDataTemplate = new DataTemplate(typeof(Ticked_UntickedQuestionActualCell));
			// Custom_Binary gets its own cell class because it adds TrueText and FalseText
			// bindings, which the fixed-wording question cells don't set.
			CustomBinaryQuestionDataTemplate = new DataTemplate(typeof(CustomBinaryQuestionActualCell));

			SliderFieldDataTemplate = new DataTemplate(typeof(SliderFieldActualCell));

			SelectFieldDataTemplate = new DataTemplate(typeof(SelectFieldActualCell));
			RadioSelectDataTemplate = new DataTemplate(typeof(RadioSelectActualCell));
			RadioMultiSelectDataTemplate = new DataTemplate(typeof(RadioMultiSelectActualCell));


			ErrorDataTemplate = new DataTemplate(typeof(DefaultActualCell));

		}

		//These bind the form response data properties and form element properties to each underlying cell element
		//It sets the cells's view properties to point to the formresponsedata's field
		#region Bindings
		public static Cells.BaseCell AddBaseCellBindings(BaseCell baseCell)
		{
			// Binding paths are relative to the cell's binding context, which the list sets to the
			// row's FormResponseData. Paths without a prefix (CommentValue, IsComplete) read the
			// response, and FormElement.* paths read the element definition the response answers.
			baseCell.SetBinding(BaseCell.CommentValueProperty, "CommentValue");

			// The default comment and the comment prompt come from the element definition, while
			// whether the extra comment entry is shown comes from the response row.
			baseCell.SetBinding(BaseCell.DefaultCommentValueProperty, "FormElement.DefaultCommentValue");
			baseCell.SetBinding(BaseCell.CommentPromptProperty, "FormElement.CommentTriggerPrompt");
			baseCell.SetBinding(BaseCell.ShowCommentProperty, "ShowExtraCommentEntry");

			baseCell.SetBinding(BaseCell.PhotoPromptProperty, "FormElement.PhotoTriggerPrompt");
			baseCell.SetBinding(BaseCell.ShowPhotoButtonProperty, "ShowPhotoButton");

			baseCell.SetBinding(BaseCell.MessagePromptProperty, "MessagePrompt");

			baseCell.SetBinding(BaseCell.ErrorTextProperty, "FormElement.ErrorDetail");

			baseCell.SetBinding(BaseCell.LastEditedProperty, "ResponseDatestamp");

			// This path goes through ParentViewModel, which OnSelectTemplate assigns, so the
			// page-level highlight setting reaches every cell through its own row.
			baseCell.SetBinding(BaseCell.HighlightIfNotCompleteProperty, "ParentViewModel.EditableModel.Form.HighlightIncomplete");
			baseCell.SetBinding(BaseCell.IsCompleteProperty, "IsComplete");
			baseCell.SetBinding(BaseCell.IsRejectedProperty, "IsRejected");
			baseCell.SetBinding(BaseCell.IsRequiredProperty, "FormElement.IsRequired");

			baseCell.SetBinding(BaseCell.PhotoRecordsProperty, "MediaFilePaths");
			baseCell.SetBinding(BaseCell.MenuOptionsProperty, "ActionStrings");

			baseCell.SetBinding(BaseCell.AlertTitleProperty, "FormElement.AlertTitle");
			baseCell.SetBinding(BaseCell.AlertMessageProperty, "FormElement.AlertMessage");
			baseCell.SetBinding(BaseCell.AlertPromptProperty, "FormElement.AlertPrompt");
			baseCell.SetBinding(BaseCell.AlertDataProperty, "FormElement.AlertData");

			// Binds the whole ParentViewModel object, not one of its properties, so the cell
			// receives whatever object the selector assigned.
			baseCell.SetBinding(BaseCell.IsActiveControllerProperty, "ParentViewModel");

			// Editing is switched on only when both conditions hold: the page allows editing and
			// the element is not read-only. For example, EditEnabled true with IsReadOnly true
			// leaves the cell disabled. When either condition stops holding, the trigger's setter
			// is undone and IsEnabled falls back to its base value.
			var enableEditingTrigger = new MultiTrigger(typeof(BaseCell));
			enableEditingTrigger.Conditions.Add(new BindingCondition
			{
				Binding = new Binding("ParentViewModel.EditEnabled"),
				Value = true
			});
			enableEditingTrigger.Conditions.Add(new BindingCondition
			{
				Binding = new Binding("FormElement.IsReadOnly"),
				Value = false
			});
			enableEditingTrigger.Setters.Add(new Setter
			{
				Property = BaseCell.IsEnabledProperty,
				Value = true
			});
			baseCell.Triggers.Add(enableEditingTrigger);
			// Sets the base value that the trigger overrides. Without it the cell would keep the
			// Xamarin.Forms default of enabled even when editing is off.
			baseCell.IsEnabled = false;

			baseCell.SetBinding(BaseCell.TakePhotoCommandProperty, "TakePhotoCommand");
			baseCell.SetBinding(BaseCell.AddPhotoCommandProperty, "AddPhotoCommand");

			// Returns the same cell it was given so the calls can be chained. The cell classes
			// ignore the return value.
			return baseCell;
		}

		public static Cells.BaseLabelCell AddBaseLabelCellBindings(BaseLabelCell baseLabelCell)
		{
			// The title is the element's StringValue, not the response's. SignatureFieldActualCell
			// skips this helper and binds that same path to its prompt instead.
			baseLabelCell.SetBinding(BaseLabelCell.TitleProperty, "FormElement.StringValue");
			return baseLabelCell;
		}

		public static Cells.BaseBinaryQuestionCell AddBaseBinaryQuestionCellBindings(BaseBinaryQuestionCell baseBinaryQuestionCell)
		{
			// The answer (BitValue) comes from the response and its default from the element. The
			// element's own BitValue is reused here as the N/A switch, passed through
			// IntToBoolConverter(false) to reach a bool property.
			baseBinaryQuestionCell.SetBinding(BaseBinaryQuestionCell.ValueProperty, "BitValue");
			baseBinaryQuestionCell.SetBinding(BaseBinaryQuestionCell.DefaultValueProperty, "FormElement.DefaultBitValue");
			baseBinaryQuestionCell.SetBinding(BaseBinaryQuestionCell.ShowNAProperty, "FormElement.BitValue", converter: new IntToBoolConverter(false));

			return baseBinaryQuestionCell;
		}
		#endregion

		//This is the "DataTemplateSelector", which returns a specific template (crafted above) based on the ElementID
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// The as cast turns any item that isn't a FormResponseData into null, so it takes the
			// same error path as a row with no FormElement.
			var itemModel = item as FormResponseData;
			if (itemModel == null || itemModel.FormElement == null)
			{
				return ErrorDataTemplate;
			}

			// Assigned before the template is returned so that bindings going through
			// ParentViewModel (EditEnabled, HighlightIncomplete, SignatureTappedCommand) have an
			// object to read when the cell is bound. It overwrites any earlier value each time the
			// row passes through here.
			itemModel.ParentViewModel = pageViewModel;

			//This is not strictly necessary, but I wanted to monitor the elements added to make sure I was covering
			//all my bases, especially when re-polling the form after making an edit, where all elements were checked previously
			if (!elementsAdded.Contains(itemModel.FormElement.formElementTypeID))
			{
				numberOfElementsImplemented++;
				elementsAdded.Add(itemModel.FormElement.formElementTypeID);
			}

			// Each case returns the prebuilt template for its type. Any type value without a case
			// falls to default and gets the error cell, so a new element type shows as an error
			// row until it is added here.
			switch (itemModel.FormElement.formElementTypeID)
			{
				case FormElementType.Title:
					return TitleHeadingDataTemplate;
				case FormElementType.Subtitle:
					return SubtitleHeadingDataTemplate;
				case FormElementType.Image:
					return ImageDataTemplate;
				case FormElementType.InlineImage:
					return InlineImageDataTemplate;
				case FormElementType.EmbeddedFileRecord:
					return EmbeddedFileRecordDataTemplate;
				case FormElementType.ExternalURL:
					return ExternalURLDataTemplate;

				case FormElementType.Heading1:
					return Heading1DataTemplate;
				case FormElementType.Heading2:
					return Heading2DataTemplate;
				case FormElementType.Heading3:
					return Heading3DataTemplate;
				case FormElementType.Comment:
					return CommentDataTemplate;

				case FormElementType.Disclaimer:
					return DisclaimerDataTemplate;
				case FormElementType.Footnote:
					return FootnoteDataTemplate;
				case FormElementType.TermsAndConditions:
					return TermsAndConditionsDataTemplate;

				case FormElementType.TextField:
					return TextFieldDataTemplate;
				case FormElementType.NumericField:
					return NumericFieldDataTemplate;
				case FormElementType.DecimalField:
					return DecimalFieldDataTemplate;
				case FormElementType.TextArea:
					return TextAreaDataTemplate;

				case FormElementType.PhotoField:
					return PhotoFieldDataTemplate;
				case FormElementType.SignatureField:
					return SignatureFieldDataTemplate;
				case FormElementType.DateField:
					return DateFieldDataTemplate;
				case FormElementType.TimeField:
					return TimeFieldDataTemplate;

				case FormElementType.Yes_No:
					return Yes_NoQuestionDataTemplate;
				case FormElementType.No_Yes:
					return No_YesQuestionDataTemplate;
				case FormElementType.Pass_Fail:
					return Pass_FailQuestionDataTemplate;
				case FormElementType.Checked_NotChecked:
					return Checked_NotCheckedQuestionDataTemplate;
				case FormElementType.Done_NotDone:
					return Done_NotDoneQuestionDataTemplate;
				case FormElementType.Completed_NotCompleted:
					return Completed_NotCompletedQuestionDataTemplate;
				case FormElementType.Acceptable_Unacceptable:
					return Acceptable_UnacceptableQuestionDataTemplate;
				case FormElementType.Custom_Binary:
					return CustomBinaryQuestionDataTemplate;
				case FormElementType.Ticked_Unticked:
					return Ticked_UntickedQuestionDataTemplate;

				case FormElementType.Slider:
					return SliderFieldDataTemplate;

				case FormElementType.Select:
					return SelectFieldDataTemplate;
				case FormElementType.RadioSelect:
					return RadioSelectDataTemplate;
				// ChecklistControl rows use the multi-select radio cell, which binds the checklist
				// values rather than the select values.
				case FormElementType.ChecklistControl:
					return RadioMultiSelectDataTemplate;

				default:
					return ErrorDataTemplate;
			}
		}
	}
}
