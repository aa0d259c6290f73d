/*
 * Starts the client as a single copy. If another copy already holds the mutex, it forwards any
 * command-line arguments over a named pipe and exits with code 2. Otherwise it loads settings, and
 * a load failure is only logged. It then runs InitializeApplication, which must succeed or the app
 * shows the exception and shuts down. Only a confirmed login with a session opens the main window.
 * On exit it shuts down business content, saves settings and releases barcode handling.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.Client.Windows;
using Garveno.ProductionClient.ApiResultErrorFormaters;
using Garveno.ProductionClient.LocalStorage;
using Garveno.ProductionClient.Utility.Barcode;
using Garveno.ProductionClient.Utility.Voice;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Setting the working directory first makes relative file paths resolve against the
            // startup path, whatever directory the process was launched from.
            Directory.SetCurrentDirectory(ClientProgram.StartupPath);

            // The name must be set before the mutex check because it also names the pipe that a
            // second copy sends its arguments to.
            ClientProgram.Current.ApplicationName = "ProductionClient";
            Log.Default.Information("Application Startup.");

            if (!ClientProgram.Current.TryGetMutex("GARVENO_PRODUCTION_CLIENT"))
            {
                if (e.Args.Any())
                {
                    NamedPipeServer.SendMessage(ClientProgram.Current.ApplicationName, string.Join(" ", e.Args));
                }
                // Exit code 2 marks the already-running case; the other shutdowns in this method
                // use the default code.
                Shutdown(2);
                return;
            }

            ClientProgram.Current.UseWpf();

            Settings.Default.FileName = Path.Combine(ClientProgram.Current.AppDataDirectory, "Settings.xml");
            try
            {
                Settings.Default.Load();
            }
            catch (Exception ex)
            {
                Log.Default.Exception(ex);
            }

            try
            {
                InitializeApplication();
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex, "Initialize Application");
                Shutdown();
                return;
            }

            // Both conditions are required: a cancelled dialog, or a true result with no session,
            // ends the application.
            if (new LoginBox { WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = true }.ShowDialog() == true
                && AppStatus.Default.LoginSession != null)
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
            }
            else
            {
                Shutdown();
            }
        }
        private void InitializeApplication()
        {
            SQLiteDb.Initialize(Path.Combine(ClientProgram.Current.AppDataDirectory, "local.db"));

            #region 初始化字典资源文件
            // A language resource that is missing, or whose load returns null, is skipped without
            // error; Lang.Initialize runs only after every available language has been added.
            foreach (var path in new[] { "Resources/Languages/en.US.xml", "Resources/Languages/zh.CHS.xml" })
            {
                var info = App.GetResourceStream(new Uri(path, UriKind.Relative));
                if (info != null)
                {
                    var language = Lang.LoadXml(info.Stream);
                    if (language != null)
                        Lang.Languages.Add(language);
                }
            }

            #endregion

            Lang.Initialize();
            AppStatus.Default.Initialize();
            WebServerManage.Default.Load();
            BarcodeHelper.Initialize();

            #region 初始化阻塞组
            MessageHost.Default.InitializeBlockedMessagesGroups();
            #endregion

            #region 初始化错误信息解析器
            ApiResult.ErrorFormaters.Add(new NotEnoughMaterialsErrorFormater());
            ApiResult.ErrorFormaters.Add(new PreviousProcedureNotReportedErrorFormater());
            #endregion

            PdfPrinter.Initialize(Settings.Default.Get("GhostscriptDirectory"));
            VoiceEngine.Default.RefreshDeviceId(Settings.Default.GetInt("SoundDeviceId"));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            try
            {
                // All three steps share one try block, so if an earlier step throws, the later
                // ones, including saving settings, do not run.
                BusinessContent.Default.Shutdown();
                Settings.Default.Save();
                BarcodeHelper.Exit();
            }
            catch (Exception ex)
            {
                Notification.Default.Exception(ex);
            }
        }
    }
}
