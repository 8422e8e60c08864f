using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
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

        [Theory]
        [InlineData(null, 20, HttpStatusCode.Created)]              // the app's own token
        [InlineData("not-the-key", 20, HttpStatusCode.Unauthorized)]
        [InlineData("", -1, HttpStatusCode.Unauthorized)]           // the right key, expired a minute ago
        public void ServiceBusAcceptsOnlyAValidSignatureBeforeItsExpiry(string key, int expiresInMinutes, HttpStatusCode expected)
        {
            var app = new BWSUSAzureServices();
            string token = (string)typeof(BWSUSAzureServices).GetMethod("GetSasToken", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new object[] { "debug" });
            if (key != null)
                token = Token("https://" + Host + "/debug", key.Length > 0 ? key : app.SharedAccessKey, app.SharedAccessKeyName, expiresInMinutes);
            string text = Guid.NewGuid().ToString("N");

            using var http = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, "https://" + Host + "/debug/messages") { Content = new StringContent(text) };
            request.Headers.TryAddWithoutValidation("Authorization", token);
            var status = http.Send(request).StatusCode;

            Assert.Equal(expected, status);
            Assert.Equal(expected == HttpStatusCode.Created, Received(Host, "debug").Contains(text));
        }

        static string Token(string resource, string key, string keyName, int expiresInMinutes)
        {
            string expiry = DateTimeOffset.UtcNow.AddMinutes(expiresInMinutes).ToUnixTimeSeconds().ToString();
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            string sig = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(resource) + "\n" + expiry)));
            return $"SharedAccessSignature sr={WebUtility.UrlEncode(resource)}&sig={WebUtility.UrlEncode(sig)}&se={expiry}&skn={keyName}";
        }
    }
}
