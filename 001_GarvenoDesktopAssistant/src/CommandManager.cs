using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Garveno.Client;

namespace Garveno.DesktopAssistant
{
    public class CommandManager
	{
        public const string Protocol =  "rohanda";

        private const string Prefix =  "rohanda://";

        public static readonly CommandManager Default = new CommandManager();

        private readonly List<ICommandHandler> CommandHandlers = new List<ICommandHandler>();

        private readonly NamedPipeServer PipeMessageServer;
        private bool PipeMessageServerIsRunning;

        private readonly List<Thread> Threads = new List<Thread>();
    
        private CommandManager()
        {
            PipeMessageServer = new NamedPipeServer();
            PipeMessageServer.NewMessageReceived += NewMessageReceived;
            Application.ApplicationExit += Application_ApplicationExit;
        }

        public void Execute(string command)
        {
            if (string.IsNullOrEmpty(command) || !command.StartsWith(Prefix))
            {
                return;
            }

            string action = null;
            string args = null;

            command = WebUtility.HtmlDecode(command.Trim());
            string actionAndArgs = command.Substring(Prefix.Length, command.Length - Prefix.Length);
            int slashIndex = actionAndArgs.IndexOf('/');
            if (slashIndex > -1)
            {
                action = actionAndArgs.Substring(0, slashIndex);
                args = actionAndArgs.Substring(slashIndex + 1, actionAndArgs.Length - slashIndex - 1);
            }
            else
            {
                action = actionAndArgs;
            }

            var handlers = CommandHandlers.Where(ch => string.Equals(ch.Name, action, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var handler in handlers)
            {
                Thread thread = new Thread(() =>
                {
                    handler.Execute(args);
                });
                // WinForms dialogs and other COM-based components need a single-threaded
                // apartment, which new threads do not get by default.
                thread.SetApartmentState(ApartmentState.STA);
                // Execute may be called from more than one thread, so the list is locked. Finished
                // threads are pruned on each add so the list does not grow without bound.
                lock (Threads)
                {
                    Threads.RemoveAll(t => !t.IsAlive);
                    Threads.Add(thread);
                }
                thread.Start();
            }
        }

        public void NewMessageReceived(object sender, PipeMessageEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Message))
			{
				this.Execute(e.Message);
			}
		}

		public void Initialize()
		{
            CommandHandlers.Add(new CommandHandlers.PrintCommandHandler());
            PipeMessageServer.Start(ClientProgram.Current.ApplicationName);
            PipeMessageServerIsRunning = true;
        }

		private void Application_ApplicationExit(object sender, EventArgs e)
		{
            if (PipeMessageServerIsRunning)
            {
                PipeMessageServer.Stop();
            }
		}
	}
}
