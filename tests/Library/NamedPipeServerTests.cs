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
            var received = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var arrived = new CountdownEvent(2);
            server.NewMessageReceived += (s, e) => { received.Enqueue(e.Message); arrived.Signal(); };
            server.Start(name);
            try
            {
                // back to back, as two launches in a row send them
                Assert.True(NamedPipeServer.SendMessage(name, "rohanda://Print/e30="));
                Assert.True(NamedPipeServer.SendMessage(name, "second"));
                Assert.True(arrived.Wait(10000));
                Assert.Equal(new[] { "rohanda://Print/e30=", "second" }, received);
            }
            finally
            {
                server.Stop();
            }
            Assert.False(NamedPipeServer.SendMessage(name, "late", 500));
        }
    }
}
