using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Garveno.Client;
using Garveno.DesktopAssistant;
using Xunit;

namespace Garveno.Tests.DesktopAssistant
{
    public class CommandManagerTests
    {
        private class RecordingHandler : ICommandHandler
        {
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
            public string Name => "Record";
            public void Execute(string args) => Received.Add(args ?? "<null>");
        }

        [Fact]
        public void CommandFromThePipeIsDecodedAndDispatchedToItsHandler()
        {
            var handler = new RecordingHandler();
            var handlers = (List<ICommandHandler>)typeof(CommandManager)
                .GetField("CommandHandlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CommandManager.Default);
            CommandManager.Default.Initialize();
            handlers.Add(handler);

            string pipe = ClientProgram.Current.ApplicationName;
            Assert.True(NamedPipeServer.SendMessage(pipe, "rohanda://record/eyJ0aXRsZSI6IkEmQiJ9&amp;x=1"));
            Assert.True(handler.Received.TryTake(out string args, 10000));
            Assert.Equal("eyJ0aXRsZSI6IkEmQiJ9&x=1", args);

            // Not the program's protocol: nothing runs. An action without arguments gets none.
            CommandManager.Default.Execute("other://Record/1");
            CommandManager.Default.Execute("rohanda://RECORD");
            Assert.True(handler.Received.TryTake(out args, 10000));
            Assert.Equal("<null>", args);
            Assert.False(handler.Received.TryTake(out args, 500));
        }
    }
}
