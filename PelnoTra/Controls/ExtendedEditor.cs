using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Editor with a nullable LineCount; this part only declares the class, whose properties
    /// (LineCount, DefaultValue) are in ExtendedEditor.Properties.cs.
    /// </summary>
    public partial class ExtendedEditor : Editor
    {
    }
}
