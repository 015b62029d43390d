// Stand-in for Xamarin.Forms.Platform.Android: a renderer keeps a native control for one Xamarin.Forms view,
// runs OnElementChanged when it is given an element and OnElementPropertyChanged on that element's changes.
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context)
        {
            Context = context;
        }

        protected Context Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element
        {
            get { return Element; }
        }

        /// <summary>
        /// This stub gives the native control here, whereas in Xamarin.Forms the renderer is itself
        /// an Android view group that holds the control, and View gives the renderer.
        /// </summary>
        global::Android.Views.View IVisualElementRenderer.View
        {
            get { return Control; }
        }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;

            Element = (TView)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;

            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual TNativeView CreateNativeControl()
        {
            return null;
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            UpdateIsEnabled();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        /// <summary>
        /// Only IsEnabled reaches the control in this stub.
        /// </summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                UpdateIsEnabled();
        }

        void UpdateIsEnabled()
        {
            if (Control != null && Element != null)
                Control.Enabled = Element.IsEnabled;
        }
    }
}
