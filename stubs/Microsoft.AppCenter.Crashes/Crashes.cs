// Stand-in for Microsoft.AppCenter.Crashes: the service type given to AppCenter.Start.
namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
