/*
 * Restarts the program by writing a temporary batch file that waits, starts the same command line
 * again and deletes itself, then running that file hidden. Restart does not end the current
 * process, so the caller has to let it exit within the wait.
 */
namespace Garveno.Client
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public static class AppHelper
    {
        public static void Restart()
        {
            string file = GenerateBatchFile();
            if (File.Exists(file))
            {
                var info = new ProcessStartInfo()
                {
                    FileName = file,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Process.Start(info);
            }
        }

        private static string GenerateBatchFile()
        {
            // A new GUID per call keeps separate restarts from sharing one batch file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bat");

            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine("echo Waiting for Main Program End...");
                    // The five-second pause gives the current process time to exit before the new
                    // one starts.
                    writer.WriteLine("@timeout /t 5");
                    writer.WriteLine();
                    writer.WriteLine(":: Start the Program");

                    // The empty quoted title stops start from taking a quoted executable path as
                    // the window title; arguments with spaces are quoted, so C:\My App\a.exe
                    // becomes "C:\My App\a.exe".
                    writer.Write("start \"\" ");
                    foreach (var arg in Environment.GetCommandLineArgs())
                    {
                        if (arg.Contains(" "))
                        {
                            writer.Write("\"" + arg + "\" ");
                        }
                        else
                        {
                            writer.Write(arg + " ");
                        }
                    }

                    writer.WriteLine();
                    writer.WriteLine("Del \"" + file + "\"");
                }
            }

            return file;
        }

    }
}
