using Xamarin.Forms;

namespace PelnoTra.Controls
{
    /// <summary>
    /// Button drawn without the platform's inner padding; the Android head's ZeroPaddingRenderer
    /// clears it.
    /// </summary>
    public class ZeroPaddingButton : Button
    {
    }
}
