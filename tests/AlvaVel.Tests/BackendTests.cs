using AlvaVel.Services;
using Xunit;

namespace AlvaVel.Tests
{
    public class BackendTests : DeviceTest
    {
        /// <summary>
        /// The host the debug messages are sent to.
        /// </summary>
        const string Host = "sample-debug-bus.servicebus.windows.net";

        [Fact]
        public void MessageTheAppSendsIsAcceptedAndStored()
        {
            // A unique text picks this test's message out of everything the backend has stored.
            string text = Guid.NewGuid().ToString("N");

            new BWSUSAzureServices().CreateServiceBusMSG(text, "geo1").Wait();

            // The body carries a prefix before the text, so only its end is compared.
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
            // The body ends with ":<SRNummer>: <text>".
            Assert.All(got, m => Assert.EndsWith(":" + sr + ": " + text, m));
        }

        [Fact]
        public void SendsThatFailReportFalse()
        {
            // With no network every send reports false instead of throwing.
            Device.SetNetwork(false, false);

            Assert.False(new BWSUSAzureServices().CreateServiceBusMSG("x", "geo1").Result);
            Assert.False(new BWSUSAzureServices().SendRawNotificationAsync("x").Result);
            Assert.False(new BRALAFENAzureServices().CreateServiceBusMSG("x", "geo1").Result);
        }

        [Fact]
        public void PushCarriesTheTextAsJson()
        {
            // The quotes and the apostrophe check that the text is escaped as JSON and comes back
            // unchanged.
            string id = Guid.NewGuid().ToString("N"), text = "Bin gleich da, it's \"" + id + "\"";

            Assert.True(new BWSUSAzureServices().SendRawNotificationAsync(text).Result);

            var sent = Received("sample-hub.servicebus.example", "sample-hub").Single(m => m.Contains(id));
            Assert.Equal(text, System.Text.Json.JsonDocument.Parse(sent).RootElement.GetProperty("message").GetProperty("notification").GetProperty("body").GetString());
        }
    }
}
