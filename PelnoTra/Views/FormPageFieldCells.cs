/*
 * Defines the cell classes that the form page's templates create, one per element type plus an
 * error fallback. Each constructor builds the matching inner cell, binds its type-specific value,
 * default and option properties to paths on the row, applies the selector's shared helpers, and
 * sets the result as the ViewCell's View. Most constructors call AddBaseCellBindings and then
 * AddBaseLabelCellBindings, and the binary questions also call AddBaseBinaryQuestionCellBindings.
 * The element fields IntValue and BitValue take a different meaning per cell, such as a line
 * count, a maximum length, a comma switch or a vertical layout switch.
 */
using System.Diagnostics.CodeAnalysis;
using PelnoTra.Cells;
using PelnoTra.Converters;
using Xamarin.Forms;

namespace PelnoTra.Views
{
    /// <summary>
    /// A label-only cell: its only bindings are the two shared helpers, so it carries the element's
    /// title plus the common comment, photo, alert and editing state.
    /// </summary>
    public class DisclaimerActualCell : ViewCell
    {
        public DisclaimerActualCell()
        {
            var cell = new PelnoTra.Cells.DisclaimerCell();
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            // View is assigned last so the row's content is the fully bound cell; a ViewCell has
            // nothing to display until View is set.
            View = cell;
        }
    }

    /// <summary>
    /// Same shape as DisclaimerActualCell, differing only in the inner cell class.
    /// </summary>
    public class FootnoteActualCell : ViewCell
    {
        public FootnoteActualCell()
        {
            var cell = new PelnoTra.Cells.FootnoteCell();
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class TermsAndConditionsActualCell : ViewCell
    {
        public TermsAndConditionsActualCell()
        {
            var cell = new PelnoTra.Cells.TermsAndConditionsCell()
            {
            };
            // The accept value is the response's BitValue passed through
            // IntToBoolConverter(false), so an int on the row drives a bool on the cell. The long
            // text is read from the element's FormatObject, separate from the title that the label
            // helper binds.
            cell.SetBinding(PelnoTra.Cells.TermsAndConditionsCell.ValueProperty, "BitValue", BindingMode.Default, new PelnoTra.Converters.IntToBoolConverter(false));
            cell.SetBinding(PelnoTra.Cells.TermsAndConditionsCell.TextProperty, "FormElement.FormatObject.TextValue");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class TextAreaActualCell : ViewCell
    {
        public TextAreaActualCell()
        {
            var cell = new PelnoTra.Cells.TextAreaCell()
            {
            };
            // The answer lives on the response (StringValue), while its starting default lives on
            // the element (DefaultStringValue).
            cell.SetBinding(PelnoTra.Cells.TextAreaCell.ValueProperty, "StringValue");
            cell.SetBinding(PelnoTra.Cells.TextAreaCell.DefaultValueProperty, "FormElement.DefaultStringValue");
            // FormElement.IntValue is the line count here. TextFieldActualCell and
            // NumericFieldActualCell read the same path as a maximum length, and
            // DecimalFieldActualCell reads it as the maximum number of decimal places.
            cell.SetBinding(PelnoTra.Cells.TextAreaCell.LineCountProperty, "FormElement.IntValue");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class TextFieldActualCell : ViewCell
    {
        public TextFieldActualCell()
        {
            var cell = new PelnoTra.Cells.TextFieldCell()
            {
            };
            // Same bindings as TextAreaActualCell, except IntValue feeds MaxLength instead of
            // LineCount.
            cell.SetBinding(PelnoTra.Cells.TextFieldCell.ValueProperty, "StringValue");
            cell.SetBinding(PelnoTra.Cells.TextFieldCell.DefaultValueProperty, "FormElement.DefaultStringValue");
            cell.SetBinding(PelnoTra.Cells.TextFieldCell.MaxLengthProperty, "FormElement.IntValue");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class NumericFieldActualCell : ViewCell
    {
        public NumericFieldActualCell()
        {
            var cell = new PelnoTra.Cells.NumericFieldCell()
            {
            };
            // Whole-number answers bind to the response's NumericValue. The slider, select and
            // radio select cells bind that same response property for their chosen option.
            cell.SetBinding(PelnoTra.Cells.NumericFieldCell.ValueProperty, "NumericValue");
            cell.SetBinding(PelnoTra.Cells.NumericFieldCell.DefaultValueProperty, "FormElement.DefaultNumericValue");
            cell.SetBinding(PelnoTra.Cells.NumericFieldCell.MaxLengthProperty, "FormElement.IntValue");
            // The element's BitValue is the comma display switch for the numeric and decimal
            // fields. In the radio cells the same field sets ForceVertical, and in the binary
            // questions it sets ShowNA.
            cell.SetBinding(PelnoTra.Cells.NumericFieldCell.DisplayCommasProperty, "FormElement.BitValue", BindingMode.Default, new PelnoTra.Converters.IntToBoolConverter(false));
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class DecimalFieldActualCell : ViewCell
    {
        public DecimalFieldActualCell()
        {
            var cell = new PelnoTra.Cells.DecimalFieldCell()
            {
            };
            // Decimal answers use FloatValue and DefaultFloatValue rather than the numeric pair,
            // and IntValue sets the maximum number of decimal places instead of a length.
            cell.SetBinding(PelnoTra.Cells.DecimalFieldCell.ValueProperty, "FloatValue");
            cell.SetBinding(PelnoTra.Cells.DecimalFieldCell.DefaultValueProperty, "FormElement.DefaultFloatValue");
            cell.SetBinding(PelnoTra.Cells.DecimalFieldCell.MaxDecimalPlacesProperty, "FormElement.IntValue");
            cell.SetBinding(PelnoTra.Cells.DecimalFieldCell.DisplayCommasProperty, "FormElement.BitValue", BindingMode.Default, new PelnoTra.Converters.IntToBoolConverter(false));
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    [SuppressMessage("ReSharper", "PossiblyMistakenUseOfParamsMethod")]
    public class PhotoFieldActualCell : ViewCell
    {
        /// <summary>
        /// Needs no type-specific bindings: the photo prompt, photo records and the take and add
        /// photo commands all come from AddBaseCellBindings.
        /// </summary>
        public PhotoFieldActualCell()
        {
            var cell = new PelnoTra.Cells.PhotoFieldCell()
            {
            };
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class SignatureFieldActualCell : ViewCell
    {
        public SignatureFieldActualCell()
        {
            var cell = new PelnoTra.Cells.SignatureFieldCell()
            {
            };
            // The tap command is read from the page view model through the ParentViewModel that
            // OnSelectTemplate assigns to each row, not from the row itself as TakePhotoCommand
            // is.
            cell.SetBinding(PelnoTra.Cells.SignatureFieldCell.SignatureTappedCommandProperty, "ParentViewModel.SignatureTappedCommand");
            // Takes the element's StringValue as its prompt instead of calling
            // AddBaseLabelCellBindings, so this cell's Title is not bound here.
            cell.SetBinding(PelnoTra.Cells.SignatureFieldCell.PromptTextProperty, "FormElement.StringValue");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            View = cell;
        }
    }

    public class DateFieldActualCell : ViewCell
    {
        public DateFieldActualCell()
        {
            var cell = new PelnoTra.Cells.DateFieldCell()
            {
            };
            // Follows the text field pattern: the answer comes from the response's DateValue and
            // the default from the element's DefaultDateValue.
            cell.SetBinding(PelnoTra.Cells.DateFieldCell.ValueProperty, "DateValue");
            cell.SetBinding(PelnoTra.Cells.DateFieldCell.DefaultValueProperty, "FormElement.DefaultDateValue");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class TimeFieldActualCell : ViewCell
    {
        public TimeFieldActualCell()
        {
            var cell = new PelnoTra.Cells.TimeFieldCell()
            {
            };
            // Time answers use TimeValue and DefaultTimeValue, the same split between response and
            // element as the date cell.
            cell.SetBinding(PelnoTra.Cells.TimeFieldCell.ValueProperty, "TimeValue");
            cell.SetBinding(PelnoTra.Cells.TimeFieldCell.DefaultValueProperty, "FormElement.DefaultTimeValue");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class Yes_NoQuestionActualCell : ViewCell
    {
        public Yes_NoQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Yes_NoQuestionCell()
            {
            };
            // The fixed-wording binary questions share this order of three helpers: shared base
            // state, the title, then the answer, default and N/A bindings.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class No_YesQuestionActualCell : ViewCell
    {
        public No_YesQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.No_YesQuestionCell()
            {
            };
            // Identical bindings to Yes_NoQuestionActualCell; only the inner cell class differs.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class Pass_FailQuestionActualCell : ViewCell
    {
        public Pass_FailQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Pass_FailQuestionCell()
            {
            };
            // As with the other fixed-wording questions, the choice labels are not bound here,
            // unlike CustomBinaryQuestionActualCell.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class Checked_NotCheckedQuestionActualCell : ViewCell
    {
        public Checked_NotCheckedQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Checked_NotCheckedQuestionCell()
            {
            };
            // Same three helpers; the answer is stored in the response's BitValue like every
            // binary question.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class Done_NotDoneQuestionActualCell : ViewCell
    {
        public Done_NotDoneQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Done_NotDoneQuestionCell()
            {
            };
            // Same binding set as the other binary questions, with only the inner cell class
            // changed.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class Completed_NotCompletedQuestionActualCell : ViewCell
    {
        public Completed_NotCompletedQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Completed_NotCompletedQuestionCell()
            {
            };
            // Binds the answer, default and ShowNA through the binary helper, like its siblings.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class Acceptable_UnacceptableQuestionActualCell : ViewCell
    {
        public Acceptable_UnacceptableQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Acceptable_UnacceptableQuestionCell()
            {
            };
            // Differs from the other binary questions only in the inner cell class.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class Ticked_UntickedQuestionActualCell : ViewCell
    {
        public Ticked_UntickedQuestionActualCell()
        {
            var cell = new PelnoTra.Cells.Ticked_UntickedQuestionCell()
            {
            };
            // Same three helpers as the other fixed-wording questions.
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class CustomBinaryQuestionActualCell : ViewCell
    {
        public CustomBinaryQuestionActualCell()
        {
            // Uses BaseBinaryQuestionCell itself rather than a subclass.
            var cell = new PelnoTra.Cells.BaseBinaryQuestionCell()
            {
            };
            // Binds TrueText to BitValue1String and FalseText to BitValue0String, so both choice
            // labels come from the form definition rather than from a fixed cell class.
            cell.SetBinding(PelnoTra.Cells.BaseBinaryQuestionCell.TrueTextProperty, "FormElement.BitValue1String");
            cell.SetBinding(PelnoTra.Cells.BaseBinaryQuestionCell.FalseTextProperty, "FormElement.BitValue0String");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseBinaryQuestionCellBindings(cell);
            View = cell;
        }
    }

    public class SliderFieldActualCell : ViewCell
    {
        public SliderFieldActualCell()
        {
            var cell = new PelnoTra.Cells.SliderFieldCell()
            {
            };
            // Binds both the response's NumericValue and its StringValue, to the cell's Value and
            // StringValue. The notch list comes from the element's
            // FormatObject.SliderControl.AllSliderValues.
            cell.SetBinding(PelnoTra.Cells.SliderFieldCell.ValueProperty, "NumericValue");
            cell.SetBinding(PelnoTra.Cells.SliderFieldCell.StringValueProperty, "StringValue");
            cell.SetBinding(PelnoTra.Cells.SliderFieldCell.DefaultValueProperty, "FormElement.DefaultNumericValue");
            cell.SetBinding(PelnoTra.Cells.SliderFieldCell.NotchesProperty, "FormElement.FormatObject.SliderControl.AllSliderValues");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class SelectFieldActualCell : ViewCell
    {
        public SelectFieldActualCell()
        {
            var cell = new PelnoTra.Cells.SelectFieldCell()
            {
            };
            cell.SetBinding(PelnoTra.Cells.SelectFieldCell.ValueProperty, "NumericValue");
            cell.SetBinding(PelnoTra.Cells.SelectFieldCell.StringValueProperty, "StringValue");
            cell.SetBinding(PelnoTra.Cells.SelectFieldCell.DefaultValueProperty, "FormElement.DefaultNumericValue");
            // The options are read from SelectControl.AllSelectValues, the same list
            // RadioSelectActualCell binds, so a select and a radio select on the same format
            // object offer the same choices.
            cell.SetBinding(PelnoTra.Cells.SelectFieldCell.NotchesProperty, "FormElement.FormatObject.SelectControl.AllSelectValues");
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class RadioSelectActualCell : ViewCell
    {
        public RadioSelectActualCell()
        {
            var cell = new PelnoTra.Cells.RadioSelectCell()
            {
            };
            cell.SetBinding(PelnoTra.Cells.RadioSelectCell.ValueProperty, "NumericValue");
            cell.SetBinding(PelnoTra.Cells.RadioSelectCell.StringValueProperty, "StringValue");
            cell.SetBinding(PelnoTra.Cells.RadioSelectCell.DefaultValueProperty, "FormElement.DefaultNumericValue");
            cell.SetBinding(PelnoTra.Cells.RadioSelectCell.NotchesProperty, "FormElement.FormatObject.SelectControl.AllSelectValues");
            // Same value, text, default and option bindings as SelectFieldActualCell. In addition,
            // the element's BitValue, passed through IntToBoolConverter(false), sets
            // ForceVertical.
            cell.SetBinding(PelnoTra.Cells.RadioSelectCell.ForceVerticalProperty, "FormElement.BitValue", BindingMode.Default, new PelnoTra.Converters.IntToBoolConverter(false));
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class RadioMultiSelectActualCell : ViewCell
    {
        public RadioMultiSelectActualCell()
        {
            var cell = new PelnoTra.Cells.RadioMultiSelectCell()
            {
            };
            // This cell can hold several answers, so it binds the response's MultiValue instead of
            // NumericValue and StringValue, and it has no default binding. The choices come from
            // ChecklistControl.AllChecklistValues, which matches the selector's ChecklistControl
            // case.
            cell.SetBinding(PelnoTra.Cells.RadioMultiSelectCell.ValuesProperty, "MultiValue");
            cell.SetBinding(PelnoTra.Cells.RadioMultiSelectCell.NotchesProperty, "FormElement.FormatObject.ChecklistControl.AllChecklistValues");
            cell.SetBinding(PelnoTra.Cells.RadioMultiSelectCell.ForceVerticalProperty, "FormElement.BitValue", BindingMode.Default, new PelnoTra.Converters.IntToBoolConverter(false));
            FormPageDataTemplateSelector.AddBaseCellBindings(cell);
            FormPageDataTemplateSelector.AddBaseLabelCellBindings(cell);
            View = cell;
        }
    }

    public class DefaultActualCell : ViewCell
    {
        public DefaultActualCell()
        {
            // Reuses the disclaimer cell as a plain label and skips every shared helper, so it has
            // no comment, photo, alert or editing trigger bindings.
            var cell = new PelnoTra.Cells.DisclaimerCell()
            {
            };
            // Binds Title to the whole FormElement through FormElementErrorConverter, which
            // produces the label text. When the row had no FormElement, the converter receives
            // null.
            cell.SetBinding(PelnoTra.Cells.BaseLabelCell.TitleProperty, "FormElement", BindingMode.Default, new FormElementErrorConverter());
            View = cell;
        }
    }
}
