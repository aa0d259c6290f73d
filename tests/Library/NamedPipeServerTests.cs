using System;
using System.Threading;
using Garveno.Client;
using Xunit;

namespace Garveno.Tests.Library
{
    public class NamedPipeServerTests
    {
        [Fact]
        public void MessageSentReachesTheServer()
        {
            string name = "Garveno Test " + Guid.NewGuid().ToString("N"); // program names hold spaces
            var server = new NamedPipeServer();
            string received = null;
            var arrived = new ManualResetEventSlim();
            server.NewMessageReceived += (s, e) => { received = e.Message; arrived.Set(); };
            server.Start(name);
            try
            {
                Assert.True(NamedPipeServer.SendMessage(name, "rohanda://Print/e30="));
                Assert.True(arrived.Wait(10000));
                Assert.Equal("rohanda://Print/e30=", received);
            }
            finally
            {
                server.Stop();
            }
            Assert.False(NamedPipeServer.SendMessage(name, "late", 500));
        }
    }
}
