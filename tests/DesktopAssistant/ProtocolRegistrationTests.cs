using System.Diagnostics;
using Garveno.Client.Utility;
using Garveno.DesktopAssistant;
using Xunit;

namespace Garveno.Tests.DesktopAssistant
{
    public class ProtocolRegistrationTests
    {
        [Fact]
        public void RegProtocolRegistersTheProgramAndExits()
        {
            string exe = typeof(CommandManager).Assembly.Location;
            // Start from no handler at all: Mono keeps a key it has read cached in this process, so a
            // handler left by another program would hide what the child process writes.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(CommandManager.Protocol, false);

            var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --reg-protocol") { UseShellExecute = false });
            Assert.True(process.WaitForExit(60000));

            Assert.Equal(0, process.ExitCode);
            Assert.True(ProtocolRegister.HasRegistered(CommandManager.Protocol, exe));
            Assert.False(ProtocolRegister.HasRegistered(CommandManager.Protocol, exe + "x"));
            ProtocolRegister.Unregister(CommandManager.Protocol, exe);
        }
    }
}
