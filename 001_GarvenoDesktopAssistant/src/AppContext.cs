/*
 * Runs the tray application's lifetime. A single instance, created on first use of Current, puts
 * the tray icon up and captures the UI thread's synchronization context so other threads can post
 * work back to it. The update check builds one ClientUpdate from the "update-url" setting the
 * first time it runs and asks whether a newer version exists. If the user confirms, the files are
 * downloaded and the installer is started. The tray icon is hidden both when the message loop's
 * thread exits and when the application exits.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Garveno.Client;

namespace Garveno.DesktopAssistant
{
	public class AppContext : ApplicationContext
	{
        public static readonly AppContext Current;
        /// <summary>
        /// The constructor captures the calling thread's context and creates the tray icon, so the
        /// first read of Current must happen on the UI thread.
        /// </summary>
        static AppContext()
        {
            Current = new AppContext();
        }

        private readonly SynchronizationContext UIThreadContext;
        private readonly AppNotifyIcon NotifyIcon;
        private readonly string CheckUpdateUrl;
        private ClientUpdate ClientUpdate;

        private AppContext()
        {
            NotifyIcon = new AppNotifyIcon();
            NotifyIcon.Show();
            Application.ApplicationExit += (sender, e) => NotifyIcon.Hide();

            this.UIThreadContext = new WindowsFormsSynchronizationContext();
            CheckUpdateUrl = ConfigurationManager.AppSettings["update-url"];
        }

        protected override void ExitThreadCore()
        {
            base.ExitThreadCore();

            NotifyIcon.Hide();
        }

        /// <summary>
        /// Post queues the call and returns at once. The action runs later on the UI thread, and
        /// anything it throws surfaces there, not to the caller.
        /// </summary>
        public void Invoke(Action action)
        {
            UIThreadContext.Post(args => action(), null);
        }

        public void Invoke<TArgument>(Action<TArgument> action, TArgument argument)
        {
            UIThreadContext.Post(args => action((TArgument)args), argument);
        }

        public async void CheckUpdate()
        {
            // When the URL setting is empty, ClientUpdate stays null, so every later check shows
            // the error again instead of remembering the failure.
            if (ClientUpdate == null)
            {
                if (!string.IsNullOrEmpty(CheckUpdateUrl))
                {
                    ClientUpdate = new ClientUpdate("DesktopAssistant", Application.StartupPath, CheckUpdateUrl)
                    {
                        StartupCommandLine = Environment.GetCommandLineArgs().FirstOrDefault()
                    };
                }
                else
                {
                    MessageDialog.Error("The update address is not configured.");
                    return;
                }
            }

            if (ClientUpdate != null)
            {
                try
                {
                    if (await ClientUpdate.CheckNewVersionAsync())
                    {
                        MessageDialog.ConfirmToDo("A new version has been detected, is it updated now?", Update, "Update");
                    }
                    else
                    {
                        MessageDialog.Information("You already have the latest version.", "Check Update");
                    }
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(ex);
                }
            }
        }

        private async void Update()
        {
            try
            {
                if (ClientUpdate != null && await ClientUpdate.DownloadUploadFilesAsync(CancellationToken.None))
                {
                    ClientUpdate.StartUpdateInstall();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
        }
    }
}
