/*
 * Passes text messages to a running program through a named pipe: the program starts a server
 * under a name, and a second launch sends its command line with SendMessage under the same name.
 * The server reads one message per connection on a background thread and raises
 * NewMessageReceived there.
 */
namespace Garveno.Client
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;

    public class PipeMessageEventArgs : EventArgs
    {
        public PipeMessageEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }

    public class NamedPipeServer
    {
        private Thread thread;
        private volatile bool stopping;

        public event EventHandler<PipeMessageEventArgs> NewMessageReceived;

        public string PipeName { get; private set; }

        public void Start(string pipeName)
        {
            if (this.thread != null)
            {
                return;
            }
            this.PipeName = pipeName;
            this.stopping = false;
            this.thread = new Thread(this.Listen) { IsBackground = true, Name = "NamedPipeServer " + pipeName };
            this.thread.Start();
        }

        /// <summary>
        /// Ends the listening thread; a last connection wakes it from its wait.
        /// </summary>
        public void Stop()
        {
            var listener = this.thread;
            if (listener == null)
            {
                return;
            }
            this.stopping = true;
            SendMessage(this.PipeName, string.Empty, 1000);
            listener.Join(2000);
            this.thread = null;
        }

        private void Listen()
        {
            NamedPipeServerStream server = null;
            while (!this.stopping)
            {
                try
                {
                    server = server ?? NewServerStream();
                    server.WaitForConnection();
                    if (this.stopping)
                    {
                        break;
                    }
                    // The next instance listens before this one closes: where the last instance of a
                    // name closes (Mono), connections waiting for the next one are dropped.
                    var connected = server;
                    server = NewServerStream();
                    string message;
                    using (var reader = new StreamReader(connected, Encoding.UTF8))
                    {
                        message = reader.ReadToEnd();
                    }
                    this.NewMessageReceived?.Invoke(this, new PipeMessageEventArgs(message));
                }
                catch (Exception ex)
                {
                    Log.Default.Exception(ex, "Named pipe server " + this.PipeName);
                    server?.Dispose();
                    server = null;
                    Thread.Sleep(500);
                }
            }
            server?.Dispose();
        }

        private NamedPipeServerStream NewServerStream()
        {
            return new NamedPipeServerStream(this.PipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        /// <summary>
        /// Sends one message to the server of that name; false when none answers in time.
        /// </summary>
        public static bool SendMessage(string pipeName, string message, int timeout = 5000)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(timeout);
                    var bytes = Encoding.UTF8.GetBytes(message ?? string.Empty);
                    client.Write(bytes, 0, bytes.Length);
                    client.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Default.Exception(ex, "Named pipe send " + pipeName);
                return false;
            }
        }
    }
}
