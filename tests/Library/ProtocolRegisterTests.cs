using Garveno.Client;
using Garveno.Client.Utility;
using Xunit;

namespace Garveno.Tests.Library
{
    public class ProtocolRegisterTests
    {
        [Fact]
        public void ProtocolIsRegisteredAndFound()
        {
            string exe = ClientProgram.ExecutablePath;
            ProtocolRegister.Unregister("rohanda", exe);
            Assert.False(ProtocolRegister.HasRegistered("rohanda", exe));

            Assert.True(ProtocolRegister.TryRegisterProtocol("rohanda", false));

            Assert.True(ProtocolRegister.HasRegistered("rohanda", exe));
            Assert.False(ProtocolRegister.HasRegistered("rohanda", exe + "x"));
            ProtocolRegister.Unregister("rohanda", exe);
            Assert.False(ProtocolRegister.HasRegistered("rohanda", exe));
        }
    }
}
