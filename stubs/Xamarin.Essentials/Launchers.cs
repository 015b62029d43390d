// Stand-in for Xamarin.Essentials.Browser, Map and Email: this machine has no browser, map or mail app,
// so each prints what it would open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            var address = new Uri(uri);
            Console.WriteLine("[browser] open " + address.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[map] open {0},{1} {2}",
                location.Latitude, location.Longitude, options?.Name?.Replace("\n", " / ")));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        /// <summary>
        /// Nothing here throws FeatureNotSupportedException, whereas the library's ComposeAsync
        /// throws it when the device has no mail client.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("[email] compose to " + string.Join(", ", message.To ?? new List<string>()) + ": " + message.Subject);
            return Task.CompletedTask;
        }
    }
}
