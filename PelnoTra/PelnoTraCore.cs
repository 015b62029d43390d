namespace PelnoTra
{
    public static class PelnoTraCore
    {
        public static class Settings
        {
            /// <summary>
            /// The app's main colour as hex, the PrimaryColor of the light theme.
            /// </summary>
            public static string MainColour = "#3C5267";
        }
    }
}
