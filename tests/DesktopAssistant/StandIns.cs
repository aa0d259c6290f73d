using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Garveno.Tests.DesktopAssistant
{
    /// <summary>
    /// Puts a stand-in of stubs/ where the program's class looks for it (its static path field).
    /// </summary>
    internal static class StandIns
    {
        public static void Place(System.Type owner, string pathField, string stub, [CallerFilePath] string source = null)
        {
            string target = (string)owner.GetField(pathField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "stubs"));
            File.Copy(Path.Combine(stubs, stub), target, true);
            Process.Start("chmod", "+x \"" + target + "\"").WaitForExit();
        }
    }
}
