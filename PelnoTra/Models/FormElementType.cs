/*
 * Numbers form element kinds in bands of ten: titles, images and links 1 to 6, text styles 11 to
 * 18, input fields 21 to 24, photo and signature 31 and 33, date and time 41 and 42, two-choice
 * answers 51 to 59, selection controls 71 to 74, and branch markers 93 and 94.
 */
namespace PelnoTra.Models
{
    public enum FormElementType
    {
        Title = 1,
        Subtitle = 2,
        Image = 3,
        InlineImage = 4,
        EmbeddedFileRecord = 5,
        ExternalURL = 6,

        Heading1 = 11,
        Heading2 = 12,
        Heading3 = 13,
        Comment = 14,
        Disclaimer = 15,
        Footnote = 16,
        TermsAndConditions = 17,
        Instruction = 18,

        TextField = 21,
        TextArea = 22,
        NumericField = 23,
        DecimalField = 24,

        PhotoField = 31,
        SignatureField = 33,

        DateField = 41,
        TimeField = 42,

        Yes_No = 51,
        No_Yes = 52,
        Pass_Fail = 53,
        Checked_NotChecked = 54,
        Done_NotDone = 55,
        Completed_NotCompleted = 56,
        Acceptable_Unacceptable = 57,
        Custom_Binary = 58,
        Ticked_Unticked = 59,

        Slider = 71,
        Select = 72,
        RadioSelect = 73,
        ChecklistControl = 74,


        BranchBeginMarker = 93,
        BranchEndMarker = 94,
    }
}
