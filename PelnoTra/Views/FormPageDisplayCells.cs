/*
 * Supplies the row cells for the form list. Each ActualCell wraps one form cell view in a
 * ViewCell, binds its fields to paths under FormElement of the row's binding context, and adds the
 * shared bindings from FormPageDataTemplateSelector. Heading, title, subtitle and comment cells
 * also take the shared label bindings, while image, file and URL cells bind their source or link
 * to FormElement.StringValue. FormElementErrorConverter turns an element into a message for a type
 * that has no definition.
 */
using System;
using PelnoTra.Cells;
using PelnoTra.CustomViews;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageCell = PelnoTra.Cells.ImageCell;

namespace PelnoTra.Views 
{
	public partial class FormPage : EditablePage
	{
	}

	public class FormElementErrorConverter : IValueConverter
	{
		/// <summary>
		/// For a FormElement with formElementTypeID 7 and StringValue "Notes" this yields "Form
		/// element type '7' definition not found, missing element title is 'Notes'."; null or any
		/// other value gives the fallback text.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is FormElement element)
			{
				return string.Format("Form element type '{0}' definition not found, missing element title is '{1}'.", element.formElementTypeID, element.StringValue);
			}
			return "Form element not supplied.";
		}
		/// <summary>
		/// The conversion is one-way only, so converting the message back throws
		/// NotSupportedException.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
	}

	public class TitleHeadingActualCell : ViewCell
	{
		public TitleHeadingActualCell()
		{
			var cell = new TitleHeadingCell();

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);

			View = cell;
		}
	}

	public class SubtitleHeadingActualCell : ViewCell
	{
		public SubtitleHeadingActualCell()
		{
			var cell = new SubtitleHeadingCell();

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);

			View = cell;
		}
	}

	public class ImageActualCell : ViewCell
	{
		public ImageActualCell()
		{
			var cell = new ImageCell();
			// For image rows, StringValue holds the image source.
			cell.SetBinding(ImageCell.SourceProperty, "FormElement.StringValue");

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);

			View = cell;
		}
	}

	public class InlineImageActualCell : ViewCell
	{
		public InlineImageActualCell()
		{
			var cell = new InlineImageCell();
			cell.SetBinding(ImageCell.SourceProperty, "FormElement.StringValue");

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);

			View = cell;
		}
	}

	public class EmbeddedFileRecordActualCell : ViewCell
	{
		public EmbeddedFileRecordActualCell()
		{
			var cell = new EmbeddedFileRecordCell();
			// StringValue is the file's URL, FormatObject.TextValue is its file name, and BitValue
			// says whether it may be cached.
			cell.SetBinding(EmbeddedFileRecordCell.URLProperty, "FormElement.StringValue");
			cell.SetBinding(EmbeddedFileRecordCell.FilenameProperty, "FormElement.FormatObject.TextValue");
			cell.SetBinding(EmbeddedFileRecordCell.IsCachableProperty, "FormElement.BitValue");

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);

			View = cell;
		}
	}

	public class ExternalURLActualCell : ViewCell
	{
		public ExternalURLActualCell()
		{
			var cell = new ExternalURLCell();
			// The link comes from StringValue and its visible title from FormatObject.TextValue.
			cell.SetBinding(ExternalURLCell.URLProperty, "FormElement.StringValue");
			cell.SetBinding(ExternalURLCell.TitleProperty, "FormElement.FormatObject.TextValue");

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);

			View = cell;
		}
	}

	/// <summary>
	/// Heading1, Heading2 and Heading3 cells differ only in the view they wrap, and each one takes
	/// both the base and the label bindings.
	/// </summary>
	public class Heading1ActualCell : ViewCell
	{
		public Heading1ActualCell()
		{
			var cell = new Heading1Cell();

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);

			View = cell;
		}
	}

	public class Heading2ActualCell : ViewCell
	{
		public Heading2ActualCell()
		{
			var cell = new Heading2Cell();

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);

			View = cell;
		}
	}

	public class Heading3ActualCell : ViewCell
	{
		public Heading3ActualCell()
		{
			var cell = new Heading3Cell();

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);

			View = cell;
		}
	}

	public class CommentActualCell : ViewCell
	{
		public CommentActualCell()
		{
			var cell = new CommentCell();

			FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);

			View = cell;
		}
	}
}
