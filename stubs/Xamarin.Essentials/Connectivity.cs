// Stand-in for Xamarin.Essentials.Connectivity: the phone's network state, online (Internet over WiFi) until
// the phone's screen switches it with SetOnline, which raises ConnectivityChanged.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public enum ConnectionProfile
    {
        WiFi
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public static class Connectivity
    {
        static bool online = true;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess => online ? NetworkAccess.Internet : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            online ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];

        // Called by the phone's screen on its "online" and "offline" commands.
        public static void SetOnline(bool isOnline)
        {
            if (online == isOnline)
            {
                return;
            }
            online = isOnline;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
        }
    }
}
