namespace PelnoTra.Constants
{
    /// <summary>
    /// The decimal separators accepted in number entries, as text and as characters.
    /// </summary>
    public static class StringConstants
    {
        public const string Comma = ",";
        public const string Period = ".";
        public const char CommaChar = ',';
        public const char PeriodChar = '.';
    }
}
