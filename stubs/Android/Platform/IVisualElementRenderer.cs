// Stand-in for Xamarin.Forms.Platform.Android: the renderer contract that the text screen uses to find
// the native control that a renderer built for an element.
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }
}
