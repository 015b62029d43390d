// Stand-in for Com.OneSignal (push notifications): keeps what the app gives it (app id, external
// user id, location sharing, display option and the two handlers). There is no push service here:
// the phone's screen calls OneSignal.OpenNotification(url) when its user opens a notification, and
// the kept opened-notification handler runs with that URL in the notification's additionalData.
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption
    {
        Notification
    }

    public class OSNotificationPayload
    {
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationAction
    {
        public string actionID;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
        public OSNotificationAction action;
    }

    public delegate void NotificationReceived(OSNotification notification);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public interface IOneSignal
    {
        void SetExternalUserId(string externalId);
        void RemoveExternalUserId();
        void SetLocationShared(bool shared);
        Builder StartInit(string appId);
    }

    public class Builder
    {
        internal string appId;
        internal OSInFocusDisplayOption displayOption;
        internal NotificationReceived received;
        internal NotificationOpened opened;

        public Builder InFocusDisplaying(OSInFocusDisplayOption display)
        {
            displayOption = display;
            return this;
        }

        public Builder HandleNotificationReceived(NotificationReceived handler)
        {
            received = handler;
            return this;
        }

        public Builder HandleNotificationOpened(NotificationOpened handler)
        {
            opened = handler;
            return this;
        }

        public void EndInit()
        {
            OneSignal.initialised = this;
        }
    }
}

namespace Com.OneSignal
{
    public static class OneSignal
    {
        internal static Builder initialised;

        public static IOneSignal Current { get; } = new OneSignalImplementation();

        /// <summary>
        /// What the phone does when its user opens a notification that carries this URL: the
        /// opened-notification handler kept by EndInit runs with the URL under "url" in
        /// additionalData and "defaultAction" naming that key. Returns false when no handler is kept.
        /// </summary>
        public static bool OpenNotification(string url)
        {
            NotificationOpened opened = initialised?.opened;
            if (opened == null)
            {
                return false;
            }
            var notification = new OSNotification
            {
                payload = new OSNotificationPayload
                {
                    additionalData = new Dictionary<string, object> { { "defaultAction", "url" }, { "url", url } }
                }
            };
            initialised.received?.Invoke(notification);
            opened(new OSNotificationOpenedResult { notification = notification, action = new OSNotificationAction() });
            return true;
        }
    }

    class OneSignalImplementation : IOneSignal
    {
        public string ExternalUserId { get; private set; }

        public bool LocationShared { get; private set; }

        public void SetExternalUserId(string externalId)
        {
            ExternalUserId = externalId;
        }

        public void RemoveExternalUserId()
        {
            ExternalUserId = null;
        }

        public void SetLocationShared(bool shared)
        {
            LocationShared = shared;
        }

        public Builder StartInit(string appId)
        {
            return new Builder { appId = appId };
        }
    }
}
