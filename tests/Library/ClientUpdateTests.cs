using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Garveno.Client;
using Xunit;

namespace Garveno.Tests.Library
{
    /// <summary>
    /// Runs ClientUpdate against the update-server stand-in (stubs/update-server) on a free port.
    /// </summary>
    public class ClientUpdateTests : IDisposable
    {
        private readonly string release = NewFolder();
        private readonly Process server;
        private readonly string url;

        public ClientUpdateTests() : this(null)
        {
        }

        private ClientUpdateTests(string unused, [CallerFilePath] string sourceFile = null)
        {
            File.WriteAllText(Path.Combine(this.release, "app.exe.config"), "<configuration/>");
            Directory.CreateDirectory(Path.Combine(this.release, "Languages"));
            File.WriteAllText(Path.Combine(this.release, "Languages", "en.xml"), "<language code='en-US'/>");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string dir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(sourceFile))); // tests/Library/x.cs
            this.server = Process.Start(new ProcessStartInfo("python3",
                $"\"{Path.Combine(dir, "stubs", "update-server", "update_server.py")}\" \"{this.release}\" --port {port} --version 2.0")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            this.server.StandardOutput.ReadLine(); // the server's start line
            this.url = $"http://127.0.0.1:{port}/api/core/";
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garveno-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Dispose()
        {
            this.server.Kill();
        }

        [Fact]
        public async Task NewVersionIsDownloadedAndThenFoundCurrent()
        {
            string program = NewFolder();
            File.WriteAllText(Path.Combine(program, "app.exe.config"), "<old/>");
            var update = new ClientUpdate("GarvenoDesktopAssistant", program, this.url) { DownloadDirectory = NewFolder() };

            Assert.True(await update.CheckNewVersionAsync(CancellationToken.None));
            Assert.Equal("2.0", update.NewVersion);
            Assert.True(await update.DownloadUploadFilesAsync(CancellationToken.None));

            string download = update.DownloadDirectory;
            Assert.Equal("<configuration/>", File.ReadAllText(Path.Combine(download, "app.exe.config")));
            Assert.True(File.Exists(Path.Combine(download, "Languages", "en.xml")));
            Assert.True(File.Exists(Path.Combine(download, "_UpdateConfig.xml")));
            Assert.Single(Directory.GetFiles(download, "Update_*.bat"));
            Assert.Equal("2.0", Garveno.Client.Models.VersionFile.LoadVersion(Path.Combine(download, "Version.xml")));

            // The downloaded folder holds the served version with matching files: nothing to update.
            var current = new ClientUpdate("GarvenoDesktopAssistant", download, this.url);
            Assert.False(await current.CheckNewVersionAsync(CancellationToken.None));

            // Same version, but a file that differs from its hash in Version.xml.
            File.WriteAllText(Path.Combine(download, "Languages", "en.xml"), "changed");
            Assert.True(await new ClientUpdate("GarvenoDesktopAssistant", download, this.url).CheckNewVersionAsync(CancellationToken.None));
        }
    }
}
