// Stand-in for Microsoft.AppCenter.Analytics: the service type given to AppCenter.Start, and the
// EventProperties type the app declares a field of.

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }

    public class EventProperties
    {
    }
}
