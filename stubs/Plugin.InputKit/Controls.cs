// Stand-in for Plugin.InputKit (Xamarin.Forms.InputKit): the app imports the namespace
// Plugin.InputKit.Shared.Controls and uses nothing from it, so this holds only that namespace.
namespace Plugin.InputKit.Shared.Controls
{
    public static class NamespaceHolder
    {
    }
}
