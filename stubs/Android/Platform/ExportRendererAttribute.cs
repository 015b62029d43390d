// Stand-in for Xamarin.Forms.Platform.Android: [assembly: ExportRenderer] names the renderer of an element type;
// Registrar.RegisterAll finds it because it is a HandlerAttribute.
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
