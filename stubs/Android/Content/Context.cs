// Stand-in for Mono.Android: Android.Content.Context, the base of activities that renderers are built with.
namespace Android.Content
{
    public partial class Context
    {
    }
}
