using AlvaVel.Services;
using Xunit;

namespace AlvaVel.Tests
{
    public class BackendTests : DeviceTest
    {
        const string Host = "sample-debug-bus.servicebus.windows.net";

        [Fact]
        public void MessageTheAppSendsIsAcceptedAndStored()
        {
            string text = Guid.NewGuid().ToString("N");

            new BWSUSAzureServices().CreateServiceBusMSG(text, "geo1").Wait();

            Assert.Contains(Received("sample-topic-bus.servicebus.windows.net", "geo1"), m => m.EndsWith(":" + text));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void DebugMessagesGoOutOnlyWithTheDebugSwitchOnPrefixedWithTheServiceNumber(string debugSwitch, bool sent)
        {
            string sr = Guid.NewGuid().ToString("N"), text = Guid.NewGuid().ToString("N");
            Store(("SRNummer", sr), ("DebugSwitch", debugSwitch));

            new BWSUSAzureServices().CreateServiceBusMSG(text, "debug").Wait();

            var got = Received(Host, "debug").Where(m => m.Contains(text)).ToArray();
            Assert.Equal(sent ? 1 : 0, got.Length);
            Assert.All(got, m => Assert.EndsWith(":" + sr + ": " + text, m));
        }
    }
}
