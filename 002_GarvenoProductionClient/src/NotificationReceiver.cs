/*
 * The program's one connection to the server's notification hub. It joins the given notification
 * groups (named in the hub URL's "groups" query), takes the production client's hub methods from
 * ProductionClientSignalRHandler, and raises MessageReceived, on the UI thread, for each
 * notification that the hub sends with the method name "MessageReceived".
 */
using System;
using System.Windows;
using Microsoft.AspNetCore.SignalR.Client;

namespace Garveno.ProductionClient
{
    public class NotificationReceiver : ProductionClientSignalRHandler
    {
        public NotificationReceiver(string hubUrl, string[] groups, string token)
            : base(hubUrl + (hubUrl.Contains("?") ? "&" : "?") + "groups=" + Uri.EscapeDataString(string.Join(",", groups)), token)
        {
        }

        public event NotificationEventHandler MessageReceived;

        protected override void InitializeConnection(HubConnection connection)
        {
            base.InitializeConnection(connection);
            connection.On<RemoteNotification>(nameof(MessageReceived), OnMessageReceived);
        }

        private void OnMessageReceived(RemoteNotification notification)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.BeginInvoke(new Action(() => MessageReceived?.Invoke(this, new NotificationEventArgs(notification))));
            else
                MessageReceived?.Invoke(this, new NotificationEventArgs(notification));
        }
    }
}
