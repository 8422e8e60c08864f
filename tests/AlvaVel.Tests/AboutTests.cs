using System.Security.Cryptography;
using System.Text;
using AlvaVel.Helpers;
using Android.Widget;
using Xunit;

namespace AlvaVel.Tests
{
    public class AboutTests : NewsPageTest
    {
        static string Text(string id) => Device.Find<TextView>(id).Text;

        [Fact]
        public void AboutShowsTheIdsAndVersionOpensThePrivacyLinkTheHelpFeedAndTheAmazonLogin()
        {
            StartApp();
            Assert.True(Device.Tap("navAbout"));
            Device.Idle();

            Assert.Equal("Geräte ID  : " + Stored("DeviceID"), Text("txt_DeviceID"));
            // A missing ClientRegistrationID shows as nothing before the "--".
            Assert.Equal("Client ID  : " + (Stored("ClientRegistrationID") ?? "") + "--" + Stored("FileMessageID"), Text("txt_ClientID"));
            Assert.Equal("App Version: 1.0", Text("txt_version"));
            Assert.Equal("Alexa Skill aktivieren", Text("button_aws"));

            Assert.True(Device.Tap("txt_dsr"));
            // The activity log gives the intent action and its data URI, separated by one space.
            Assert.Equal("android.intent.action.VIEW http://privacy.app-vendor.example/", Printed("activity").Last());

            Assert.True(Device.Tap("button_aws"));
            Device.Idle();
            Assert.StartsWith("Alexa Skill Registrierung (beta) | Bei der Registrierung dieser App", Printed("dialog").Last());
            Assert.True(Device.PressDialogButton("OK"));
            Device.Idle();
            // OK on the sign-in dialog opens the web page activity, which loads the Amazon sign-in
            // address into webview1.
            Assert.Equal("WebPageToastExpress", Printed("activity").Last());
            Assert.StartsWith("webview1 | https://www.amazon.com/ap/oa?client_id=", Printed("webview").Last());
        }

        [Fact]
        public void TheHelpFeedClosesWhenAboutIsLeftAndTheNewsPageAndItsCacheHoldOnlyTheNews()
        {
            StartApp();
            // Turns automatic updates off before the help feed is opened.
            Store(("AutoUpdate", "0"));
            Assert.True(Device.Tap("navAbout"));
            Device.Idle();
            Assert.True(Device.Tap("button_AboutHelpPoint"));
            Assert.True(WaitFor(() => Shown("ArticlerSS").Contains("Erste Schritte")));

            Assert.True(Device.Tap("navNews"));
            // Leaving About reloads the news, so this waits up to 30 seconds of idle time.
            Device.Idle(30);
            Assert.Contains(Rente, Shown("ArticlerSS"));
            Assert.DoesNotContain("Erste Schritte", Shown("ArticlerSS"));
            Assert.Equal(Android.Views.ViewStates.Visible, Device.Find("MainApp").Visibility);
            // News and help are cached in separate database files, and neither cache takes the
            // other's articles.
            Assert.Equal(new[] { Rente, Ausweis }, Cached("RSSOfflineDB.db"));
            Assert.Equal(new[] { "Erste Schritte" }, Cached("HRSSOfflineDB.db"));
        }

        [Theory]
        [InlineData("abcdefghij", "YWJjZmdo")]
        [InlineData("abcdefghi", "YWJjZWZn")]
        [InlineData("abcdefgh", "YWJjZGVmZ2g=")]
        [InlineData("abcde", "YWJjZGU=")]
        public void AuthTokenIsBase64OfTheDeviceIdOrOfSixOfItsCharacters(string deviceId, string token)
        {
            Store(("DeviceID", deviceId));
            StartApp();
            Assert.True(Device.Tap("navAbout"));
            Device.Idle();

            Assert.Equal("Geräte ID  : " + deviceId, Text("txt_DeviceID"));
            Assert.Equal("Auth-Token : " + token, Text("txt_AuthID"));
        }

        [Fact]
        public void TheAlexaLinkCompletesThroughTheSignInRedirectAndUnlinkingSendsTheSameValues()
        {
            StartApp();
            Assert.True(Device.Tap("navAbout"));
            Device.Idle();

            // A refused sign-in closes the page and links nothing.
            SignIn("error=access_denied");
            Assert.Equal("MainActivity", Printed("activity").Last());
            Assert.Empty(AmazonWrite());
            Assert.Equal("Alexa Skill aktivieren", Text("button_aws"));

            // The person signs in on Amazon's page, which redirects to the vendor with a code.
            SignIn("code=ANSWERCODE&scope=profile");
            // Linking ends with "aws" stored as "1" and the account's email stored under
            // "awsemail".
            Assert.True(WaitFor(() => Stored("aws") == "1"));
            Device.Idle();
            Assert.Equal("alexa.nutzerin@example.org", Stored("awsemail"));
            Assert.Equal("Alexa Skill deaktivieren", Text("button_aws"));

            Assert.True(Device.Tap("button_aws"));
            Device.Idle();
            Assert.Equal("Alexa Skill Registrierung (beta)", Printed("dialog").Last().Split(" | ")[0]);
            Assert.True(Device.PressDialogButton("OK"));
            Assert.True(WaitFor(() => Stored("aws") == "0"));
            Device.Idle();
            Assert.Equal("Alexa Skill aktivieren", Text("button_aws"));

            // Single requires exactly one Add and exactly one Del request over the whole test.
            var add = AmazonWrite().Single(q => q["OPS"] == "Add");
            var del = AmazonWrite().Single(q => q["OPS"] == "Del");
            Assert.Equal(add["AWSID"], del["AWSID"]);
            Assert.Equal(add["DeviceID"], del["DeviceID"]);
            // Both values are encrypted three times with the key derived from the email, not from
            // the device id.
            Assert.Equal(ThreeTimes("alexa.nutzerin@example.org", "alexa.nutzerin@example.org"), del["AWSID"]);
            Assert.Equal(ThreeTimes(Stored("DeviceID"), "alexa.nutzerin@example.org"), del["DeviceID"]);
        }

        /// <summary>button_aws, OK, then the sign-in page redirects to the vendor's address with the given answer.</summary>
        static void SignIn(string answer)
        {
            Assert.True(Device.Tap("button_aws"));
            Device.Idle();
            Assert.True(Device.PressDialogButton("OK"));
            Device.Idle();
            Assert.True(Device.Open("webview1", "https://www.app-vendor.example/?" + answer));
            Device.Idle();
        }

        [Fact]
        public void CryptoIsDeterministicAndKeyedByThePassword()
        {
            // The same message under the same password must give the same text, so the IV cannot
            // be random.
            string secret = Crypto.Encrypt("Geheime Nachricht", "Passwort");

            Assert.Equal(secret, Crypto.Encrypt("Geheime Nachricht", "Passwort"));
            Assert.NotEqual(secret, Crypto.Encrypt("Geheime Nachricht", "Passwort2"));
            Assert.NotEqual(secret, Crypto.Encrypt("Geheime Nachrichten", "Passwort"));
            byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("Passwort"));
            using var aes = Aes.Create();
            aes.Key = key;
            // The key is SHA-256 of the password (32 bytes), and the IV is its first 16 bytes, so
            // the key alone is enough to decrypt.
            Assert.Equal("Geheime Nachricht", Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(secret), key.AsSpan(0, 16))));
        }

        /// <summary>About.Encrypt as its comment describes it: the key encrypted with itself, then the message twice with that.</summary>
        static string ThreeTimes(string message, string password)
        {
            // The key is the prefixed password encrypted under itself, and both values carry the
            // same prefix.
            string key = Crypto.Encrypt("YOUR_CRYPTO_KEY" + password, "YOUR_CRYPTO_KEY" + password);
            return Crypto.Encrypt(Crypto.Encrypt(message, key), key);
        }

        /// <summary>The query of every request AmazonWrite.aspx recorded, oldest first, its values decoded.</summary>
        static List<Dictionary<string, string>> AmazonWrite()
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("BACKEND_STATE"), "www.app-vendor.example", "AppSender", "AmazonWrite.aspx");
            if (!Directory.Exists(dir)) return new List<Dictionary<string, string>>();
            // Sorting by file name is what orders the requests, so the recorder's names must sort
            // by arrival.
            return Directory.GetFiles(dir, "*.msg").OrderBy(f => f).Select(f =>
            {
                // The first line is the request line, and its second field is the target with the
                // query.
                string target = File.ReadLines(f).First().Split(' ')[1];
                // Without a "?", IndexOf gives -1, so the whole target is read as the query.
                return target.Substring(target.IndexOf('?') + 1).Split('&').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            }).ToList();
        }
    }
}
