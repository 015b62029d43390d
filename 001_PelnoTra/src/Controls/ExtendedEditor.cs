using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Editor with a nullable LineCount property; this class only stores it, with no change
    /// callback.
    /// </summary>
    public partial class ExtendedEditor : Editor
    {
    }
}
