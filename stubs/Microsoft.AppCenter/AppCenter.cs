// Stand-in for Microsoft.AppCenter: keeps the app secret, the services and the user id it is given.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }

        public static Type[] Services { get; private set; }

        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services;
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }
    }
}
