using System;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// A notification pushed by the server's hub.
    /// </summary>
    public class RemoteNotification
    {
        public string Message { get; set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(RemoteNotification notification)
        {
            Notification = notification;
        }

        public RemoteNotification Notification { get; private set; }
    }
}
