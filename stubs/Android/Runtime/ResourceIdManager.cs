// Stand-in for Mono.Android: Android.Runtime.ResourceIdManager; the resource designer's ids are final here,
// as no library resources are merged on this machine.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
