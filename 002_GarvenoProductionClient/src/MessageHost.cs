/*
 * Keeps one application-wide list of messages and saves each new one to local storage. It mirrors
 * the active messages into a second collection that WPF binds to through a view. Local messages
 * enter through the AddMessage overloads: each is localized, stored, and then passed to the
 * display handlers unless its group is ignored. Server notifications arrive through the SignalR
 * receiver that ConfigureSignalR creates. The receiver's connection state is reported to
 * AppStatus. The change handler on Messages fills the active list, and each active message's
 * PropertyChanged handler takes it out again once IsActive turns false.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Garveno.Client;
using Garveno.ProductionClient.LocalStorage;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Xml.Serialization;

namespace Garveno.ProductionClient
{
    public class MessageHost
    {
        /// <summary>
        /// 来自服务器的消息
        /// </summary>
        public event NotificationEventHandler RemoteMessageReceived;

        /// <summary>
        /// Null until ConfigureSignalR gets a hub URL; Receiver_StateChanged reads its State rather
        /// than the event sender.
        /// </summary>
        private NotificationReceiver Receiver;

        // 放入视图的临时正在使用的消息队列
        private readonly ObservableCollection<Message> activeMessages = new ObservableCollection<Message>();

        /// <summary>
        /// Every message goes in here, active or not, and adding to it is what triggers the save;
        /// nothing in this class removes items.
        /// </summary>
        public ObservableCollection<Message> Messages { get; private set; } = new ObservableCollection<Message>();

        /// <summary>
        /// Handlers are tried in this order (dialog, toast, voice), and every one that supports a
        /// message's behaviour shows it, so one message can appear in several ways.
        /// </summary>
        public List<IMessageHandler> MessageHandlers { get; } = new List<IMessageHandler>();
        public HashSet<string> MessageGroups { get; private set; } = new HashSet<string>(new string[] { "WorkReportSuccess" }, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Case-insensitive and empty until InitializeBlockedMessagesGroups runs, so before that
        /// call no group is suppressed.
        /// </summary>
        public HashSet<string> IgnoreMessageGroups { get; private set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);


        /// <summary>
        /// The constructor is private, so Default is the only instance; the Messages handler is
        /// attached before any message can be added.
        /// </summary>
        private MessageHost()
        {
            this.Messages.CollectionChanged += Messages_CollectionChanged;
            // GetDefaultView hands back the same shared view for a given collection, so a sort or
            // filter set on ActiveMessages is seen by every binding to activeMessages.
            this.ActiveMessages = System.Windows.Data.CollectionViewSource.GetDefaultView(this.activeMessages);
            this.MessageHandlers.Add(DialogMessageHandler.Default);
            this.MessageHandlers.Add(ToastMessageHandler.Default);

            this.MessageHandlers.Add(VoiceMessageHandler.Default);
        }

        public ICollectionView ActiveMessages { get; private set; }

        /// <summary>
        /// Returns the raw list, not the view, so view sorting and filtering do not apply;
        /// enumerating it while a message is added or removed throws.
        /// </summary>
        public IEnumerable<Message> GetActiveMessages()
        {
            return this.activeMessages.AsEnumerable();
        }

        public static readonly MessageHost Default = new MessageHost();


        /// <summary>
        /// This is async void. Messages are saved after being added, and the active list is updated
        /// only after that save has finished or failed.
        /// </summary>
        private async void Messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset event carries no OldItems, so the active list is emptied as a whole.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.activeMessages.Clear();
            }
            else
            {
                if (e.OldItems != null)
                {
                    // Intersect keeps only messages that are actually active, and ToList takes a
                    // snapshot so removing from activeMessages does not disturb the enumeration.
                    foreach (Message oldMsg in e.OldItems.OfType<Message>().Intersect(this.activeMessages).ToList())
                    {
                        this.activeMessages.Remove(oldMsg);
                    }
                }

                if (e.NewItems != null)
                {
                    // 保存消息入库
                    // A failed save is logged, and the messages still reach the active list.
                    try
                    {
                        // Once this await yields, the caller's Messages.Add returns, so
                        // AddMessage's handlers can show a message before it reaches the active
                        // list.
                        await MessagesDataTable.Default.SaveAsync(e.NewItems.OfType<Message>().ToList());
                    }
                    catch (Exception ex)
                    {
                        Log.Default.Exception(ex, "MessageHost");
                    }

                    // 检查
                    foreach (Message newMsg in e.NewItems.OfType<Message>().Where((msg) => msg.IsActive).Except(this.activeMessages).ToList())
                    {
                        newMsg.PropertyChanged += Message_PropertyChanged;
                        this.activeMessages.Add(newMsg);
                    }
                }
            }
        }

        private void Message_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of IsActive to false matters; other property changes on a message are
            // ignored.
            if (sender is Message msg && e.PropertyName == nameof(msg.IsActive) && !msg.IsActive)
            {
                if (this.activeMessages.Contains(msg))
                {
                    this.activeMessages.Remove(msg);
                }
                // Once unsubscribed, setting IsActive back to true does not bring the message back
                // into the active list.
                msg.PropertyChanged -= Message_PropertyChanged;
            }
        }

        /// <summary>
        /// 启动SignalR客户端
        /// </summary>
        public async Task ConfigureSignalR(RestClient restClient, string loginToken, System.Threading.CancellationToken cancellationToken)
        {
            // If the call does not succeed, nothing is set up: Receiver stays null and no
            // connection state is reported.
            var apiResult = await restClient.GetAsync<Garveno.Client.Models.ApiResult<string>>("api/core/Notifications/HubUrl", cancellationToken, true);

            if (apiResult.IsSuccess)
            {
                string connectionString = apiResult.Value;
                if (connectionString is null)
                {
                    return;
                }
                // The receiver subscribes to these four notification groups by name and
                // authenticates with the login token.
                this.Receiver = new NotificationReceiver(connectionString, new string[] { "Normal", "Warning", "Client", "ProductionClient" }, loginToken);
                // Both handlers are attached before StartAsync so the first state changes and
                // messages are caught.
                this.Receiver.MessageReceived += Receiver_MessageReceived;
                this.Receiver.StateChanged += Receiver_StateChanged;

                await this.Receiver.StartAsync();
            }
        }

        private void Receiver_StateChanged(object sender, EventArgs e)
        {
            switch (this.Receiver.State)
            {
                case HubConnectionState.Connected:
                    AppStatus.Default.SetConnectionState(ConnectionState.Connected);
                    break;
                case HubConnectionState.Connecting:
                case HubConnectionState.Reconnecting:
                    AppStatus.Default.SetConnectionState(ConnectionState.Connecting);
                    break;
                case HubConnectionState.Disconnected:
                // Any state other than connected, connecting or reconnecting is reported as
                // disconnected.
                default:
                    AppStatus.Default.SetConnectionState(ConnectionState.Disconnected);
                    break;
            }
        }

        private void Receiver_MessageReceived(object sender, NotificationEventArgs e)
        {
            // Subscribers run in a thread-pool task, so the message is stored without waiting for
            // them.
            Task.Run(() => this.RemoteMessageReceived?.Invoke(sender, e));
            // Remote messages only set Body and the time and are added straight to Messages. They
            // skip the handlers and the group filter, so they are stored but never shown as a
            // dialog, toast or voice message.
            Message msg = new Message
            {
                Body = e.Notification.Message,
                CreateTime = DateTime.Now,
            };
            // Adding here runs the same save-then-activate path as local messages, unlike
            // AddMessage it does not switch to the UI thread first.
            this.Messages.Add(msg);
        }

        /// <summary>
        /// With no production unit, summary or group, the message is never group-filtered and its
        /// summary is derived from the body.
        /// </summary>
        public void AddMessage(Garveno.ProductionClient.Models.MessageLevel level, string title, string messageBody, MessageBehaviour behaviours)
        {
            this.AddMessage(level, null, title, messageBody, null, behaviours, null);
        }

        /// <summary>
        /// The group is null, so IgnoreMessageGroups never suppresses messages from this overload.
        /// </summary>
        public void AddMessage(Garveno.ProductionClient.Models.MessageLevel level, string productionUnitCode, string title, string messageBody, string summary, MessageBehaviour behaviours)
        {
            this.AddMessage(level, productionUnitCode, title, messageBody, summary, behaviours, null);
        }
        /// <summary>
        /// 初始化消息组集
        /// </summary>
        public void InitializeBlockedMessagesGroups()
        {
            // Cleared first so calling this again replaces the ignore list instead of adding to
            // it.
            this.IgnoreMessageGroups.Clear();
            string value = Garveno.Client.Settings.Default.Get("BlockedMessageGroups");

            // Only a missing setting gets this default; once the setting exists, just the groups
            // it lists are ignored, so success messages then show unless named.
            if (value == null) // 未设置时，默认忽略全部成功消息
            {
                this.IgnoreMessageGroups.Add("WorkReportSuccess");
                return;
            }

            // The set compares case-insensitively, so "WorkReportSuccess" and "workreportsuccess"
            // count as one group; empty items are skipped.
            foreach (var item in value.GetArray(','))
            {
                if (!string.IsNullOrEmpty(item) && !this.IgnoreMessageGroups.Contains(item))
                {
                    this.IgnoreMessageGroups.Add(item);
                }
            }
        }

        /// <summary>
        /// 发布消息
        /// </summary>
        /// <param name="level"></param>
        /// <param name="productionUnitCode"></param>
        /// <param name="title"></param>
        /// <param name="messageBody"></param>
        /// <param name="summary"></param>
        /// <param name="behaviours"></param>
        /// <param name="groupName"></param>
        public void AddMessage(MessageLevel level, string productionUnitCode, string title, string messageBody, string summary, MessageBehaviour behaviours, string groupName)
        {
            // Title, body and summary all pass through Lang.Current.GetText, so callers pass text
            // keys or source text, not already translated text.
            Message msg = new Message
            {
                Title = Lang.Current.GetText(title),
                Body = Lang.Current.GetText(messageBody),
                Summary = Lang.Current.GetText(summary),
                GroupName = groupName,
                Level = level,
                Behaviour = behaviours,
                ProductionUnitCode = productionUnitCode,
                CreateTime = DateTime.Now
            };

            // With no summary, one is made from the body: its text cut by LimitStringLength to 50,
            // then stripped of whitespace, e.g. "Box 12 done" becomes "Box12done".
            if (string.IsNullOrEmpty(msg.Summary) && !string.IsNullOrEmpty(msg.Body))
            {
                msg.Summary = Garveno.Client.StringHelper.RemoveWhiteSpace(Garveno.Client.StringHelper.LimitStringLength(msg.Body, 50));
            }
            this.AddMessage(msg);
        }

        public void AddMessage(Exception ex, MessageBehaviour behaviours)
        {
            // The exception's type name becomes the title; no group is set, so such messages are
            // never suppressed.
            Message msg = new Message
            {
                Title = Lang.Current.GetText(ex.GetType().Name),
                Body = Lang.Current.GetText(ex.Message),
                Level = MessageLevel.Error,
                Behaviour = behaviours,
                CreateTime = DateTime.Now
            };
            // Summary is never set above, so this only depends on whether the exception message is
            // non-empty.
            if (string.IsNullOrEmpty(msg.Summary) && !string.IsNullOrEmpty(msg.Body))
            {
                msg.Summary = Garveno.Client.StringHelper.RemoveWhiteSpace(Garveno.Client.StringHelper.LimitStringLength(msg.Body, 50));
            }
            this.AddMessage(msg);
        }

        public void AddMessage(Message message)
        {
            // The active list backs a view, so a message from another thread (e.g. a print started
            // on its own thread) is added on the UI thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // With no WPF application there is no dispatcher, and the message is handled on the
            // calling thread.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // BeginInvoke queues the call and returns at once, so the caller does not wait for
                // the message to be stored or shown.
                dispatcher.BeginInvoke(new Action(() => this.AddMessage(message)));
                return;
            }
            // 先创建消息
            this.Messages.Add(message);

            // 不需要处理的分组消息
            if (!string.IsNullOrEmpty(message.GroupName) && this.IgnoreMessageGroups.Contains(message.GroupName))
            {
                return;
            }

            foreach (IMessageHandler handler in this.MessageHandlers)
            {
                if (handler.IsSupport(message.Behaviour))
                {
                    handler.ShowMessage(message);
                }
            }
        }

    }
}
