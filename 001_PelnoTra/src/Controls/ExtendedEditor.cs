using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Editor with a nullable LineCount property; this class only stores it, with no change
    /// callback.
    /// </summary>
    public class ExtendedEditor : Editor
    {
        public static readonly BindableProperty LineCountProperty =
            BindableProperty.Create(
                propertyName: nameof(LineCount),
                returnType: typeof(int?),
                declaringType: typeof(ExtendedEditor)
        );
        public int? LineCount {
            get { return (int?)GetValue(LineCountProperty); }
            set { SetValue(LineCountProperty, value); }
        }
    }
}
