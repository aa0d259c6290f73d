/*
 * Loads settings and language strings, handles the protocol-registration switch, then allows only
 * one running instance. A second launch forwards its arguments over the named pipe to the running
 * instance and exits with code 2. The first instance starts the command pipe, registers the
 * "rohanda" protocol and runs the tray message loop, saving settings after the loop ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garveno.Client;
using Garveno.Client.Utility;
using Garveno.DesktopAssistant.Properties;

namespace Garveno.DesktopAssistant
{
    internal static class Program
    {
        private const string ApplicationName = "Garveno Desktop Assistant";

        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Garveno.Client.Settings.Default.Load();

            Lang.AddXmlString(Resources.zh_CHS);
            Lang.AddXmlString(Resources.en_US);
            Lang.Initialize();

            DetectSpecialOperation(args);

            Directory.SetCurrentDirectory(Application.StartupPath);
            // Both SendMessage and CommandManager.Initialize name the pipe after this, so it must
            // be set before either runs for the two instances to meet.
            ClientProgram.Current.ApplicationName = ApplicationName;
            if (!ClientProgram.Current.TryGetMutex())
            {
                if (args.Any())
                {
                    NamedPipeServer.SendMessage(ClientProgram.Current.ApplicationName, string.Join(" ", args));
                }
                return 2;
            }

            CommandManager.Default.Initialize();

            ProtocolRegister.TryRegisterProtocol(CommandManager.Protocol, true);

            Application.Run(AppContext.Current);
            Garveno.Client.Settings.Default.Save();
            return 0;
        }
        private static void DetectSpecialOperation(string[] args)
        {
            if (args == null || !args.Any())
            {
                return;
            }
            // Only the first argument is checked, case-insensitively. "--reg-protocol" registers
            // the protocol and exits with 0, or with 1 on failure unless a positive exit code is
            // already set.
            string operation = args[0].ToLower();
            if (operation == "--reg-protocol")
            {
                try
                {
                    if (ProtocolRegister.TryRegisterProtocol(CommandManager.Protocol, false))
                    {
                        Environment.Exit(0);
                    }
                    else if (Environment.ExitCode <= 0)
                    {
                        Environment.Exit(1);
                    }
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(ex);
                    Environment.Exit(1);
                }
            }
        }
    }
}
