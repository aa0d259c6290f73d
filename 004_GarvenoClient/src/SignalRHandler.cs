/*
 * Base of the clients' SignalR hub connections. It builds a connection to the hub URL that signs
 * in with a bearer token (or with a user name and password as Basic authorization), reconnects by
 * itself after a lost connection, and raises StateChanged whenever the connection state changes.
 * A subclass registers its hub methods in InitializeConnection, which runs once before the first
 * start.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

namespace Garveno.Client
{
    public class SignalRHandler
    {
        private readonly string bearer;
        private readonly string userName;
        private readonly string password;

        public SignalRHandler(string hubUrl, string bearer)
        {
            this.HubUrl = hubUrl;
            this.bearer = bearer;
        }

        public SignalRHandler(string hubUrl, string userName, string password)
        {
            this.HubUrl = hubUrl;
            this.userName = userName;
            this.password = password;
        }

        public event EventHandler StateChanged;

        public string HubUrl { get; }

        public HubConnection Connection { get; private set; }

        public HubConnectionState State => this.Connection?.State ?? HubConnectionState.Disconnected;

        /// <summary>
        /// Registers the hub methods and the state events on the connection.
        /// </summary>
        protected virtual void InitializeConnection(HubConnection connection)
        {
            connection.Closed += e => this.OnStateChanged();
            connection.Reconnecting += e => this.OnStateChanged();
            connection.Reconnected += id => this.OnStateChanged();
        }

        public async Task StartAsync()
        {
            if (this.Connection == null)
            {
                this.Connection = new HubConnectionBuilder()
                    .WithUrl(this.HubUrl, options =>
                    {
                        if (!string.IsNullOrEmpty(this.bearer))
                            options.AccessTokenProvider = () => Task.FromResult(this.bearer);
                        else if (!string.IsNullOrEmpty(this.userName))
                            options.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.userName + ":" + this.password));
                    })
                    .WithAutomaticReconnect()
                    .Build();
                this.InitializeConnection(this.Connection);
            }

            if (this.Connection.State == HubConnectionState.Disconnected)
            {
                var starting = this.Connection.StartAsync();
                this.OnStateChanged();
                try
                {
                    await starting;
                }
                finally
                {
                    this.OnStateChanged();
                }
            }
        }

        protected Task OnStateChanged()
        {
            this.StateChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }
}
