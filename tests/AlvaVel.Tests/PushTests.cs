using System.Xml.Linq;
using Android.Widget;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;

namespace AlvaVel.Tests
{
    /// <summary>
    /// Each test here starts the app against the backend and reads what the device printed, what
    /// the app stored and what the backend received.
    /// </summary>
    public class PushTests : DeviceTest
    {
        const string HubHost = "sample-hub.servicebus.example", PremiumHost = "sample-news-premium.servicebus.example";

        /// <summary>The notification the app posted last with that title: its id and the whole printed line.</summary>
        static (int Id, string Line) Notification(string title)
        {
            string line = null;
            // The assignment inside the predicate keeps the matched line for the return. Printed
            // lines are "id | title | text | actions", so field 1 is the title. With a repeated
            // title, the newest notification wins.
            Assert.True(WaitFor(() => (line = Printed("notification").LastOrDefault(l => l.Split(" | ")[1] == title)) != null, 10), "no notification " + title);
            return (int.Parse(line.Split(" | ")[0]), line);
        }

        /// <summary>Whether the device printed that line before the service was stopped.</summary>
        static bool PrintedBeforeStop(string line, string service)
        {
            // The lock keeps the two searches on one consistent output. If the service never
            // stopped, the second IndexOf is -1 and the result is false. Only the first occurrence
            // of the line counts.
            lock (Device.Output) return Device.Output.IndexOf(line) is int i && i >= 0 && i < Device.Output.IndexOf("[service] stopped " + service);
        }

        /// <summary>
        /// Returns the DeviceID the app stored on start.
        /// </summary>
        static string AppStarted()
        {
            StartApp();
            return Stored("DeviceID");
        }

        /// <summary>The device token of the hub registration the backend keeps under that id, or null.</summary>
        static string HubChannel(string id)
        {
            // Path.Combine throws if BACKEND_STATE is unset, so this only runs behind the backend.
            string file = Path.Combine(Environment.GetEnvironmentVariable("BACKEND_STATE"), "your_namespace.servicebus.windows.net", MyRegistrationService.HUB_NAME, "registrations", id + ".xml");
            // The token sits in the element whose name ends in RegistrationId but is not
            // RegistrationId itself. A missing file means no registration, which the unregister
            // check relies on.
            return File.Exists(file) ? XElement.Load(file).Elements().First(e => e.Name.LocalName.EndsWith("RegistrationId") && e.Name.LocalName != "RegistrationId").Value : null;
        }

        [Fact]
        public void StartRegistersWithTheHubAboutShowsTheIdAndANewTokenUpdatesTheRegistration()
        {
            string handedOn = null;
            bool? stoppedFirst = null;
            // The ??= keeps only the state at the first handover. A later refresh cannot hide a
            // service that had already stopped.
            Action<string> refreshed = token => { handedOn = token; stoppedFirst ??= Printed("service").Contains("stopped MyRegistrationService"); };
            MyRegistrationService.TokenRefreshed += refreshed;
            try
            {
                Store(("ViewSetting", "2"));
                AppStarted();
                Assert.True(WaitFor(() => handedOn != null, 20));
                Assert.False(stoppedFirst); // the service runs until its registration is done
                string id = Stored("ClientRegistrationID");
                Assert.False(string.IsNullOrEmpty(id));
                Assert.Equal(Device.PushToken, HubChannel(id));
                Assert.Equal(Device.PushToken, Stored("FCM-Instance-Token"));
                Assert.Equal(new[] { "broker", "news" }, Device.PushTopics.OrderBy(t => t));
                Assert.True(Device.Tap("navAbout"));
                Device.Idle();
                Assert.StartsWith("Client ID  : " + id + "--", Device.Find<TextView>("txt_ClientID").Text);

                // The wait below ends only on a token different from the first one.
                string old = handedOn;
                Device.RefreshPushToken();
                Assert.True(WaitFor(() => handedOn != old, 20));
                Device.Idle(30);

                Assert.Equal(Device.PushToken, handedOn);
                Assert.Equal(Device.PushToken, NotificationHub.Instance.Installation?.PushChannel);
                // A new token updates the existing registration under the same id; it does not
                // create another.
                Assert.Equal(id, Stored("ClientRegistrationID"));
                Assert.Equal(Device.PushToken, HubChannel(id));

                MyRegistrationService.Unregister(Android.App.Application.Context);
                Assert.Null(HubChannel(id));
            }
            finally
            {
                // The event is static, so the handler must go, or later tests would keep writing
                // into these locals.
                MyRegistrationService.TokenRefreshed -= refreshed;
            }
        }

        [Fact]
        public void DirectMessageIsShownAndTheTypedReplyGoesBackToItsSender()
        {
            string id = AppStarted();

            // Format is DIRECTMSG:receiver:sender:text. The reply below swaps receiver and sender.
            Device.DeliverPush("DIRECTMSG:" + id + ":Anna:Wo bist du?").Wait();
            var (n, line) = Notification("Nachricht von Anna");
            Assert.EndsWith(" | Wo bist du? | Antworten", line);
            // The sender is stored as ReceiverID; that is where the reply is addressed.
            Assert.Equal("Anna", Stored("ReceiverID"));

            Assert.True(Device.TapNotification(n, "Antworten", "Bin gleich da"));
            Device.Idle(30);

            // The confirmation replaces the tapped notification (same id n) and must appear before
            // the reply service stops.
            Assert.True(PrintedBeforeStop("[notification] " + n + " | Gesendet! | Ihre Nachricht an den Absender wurde gesendet. | ", "DirectReplyIntent"));
            // On this hub the reply arrives as a quoted string inside a larger message; on the
            // premium hub it arrives as the whole message.
            Assert.Contains(Received(HubHost, "sample-hub"), m => m.Contains("\"DIRECTMSG:Anna:" + id + ":Bin gleich da\""));
            Assert.Contains("DIRECTMSG:Anna:" + id + ":Bin gleich da", Received(PremiumHost, "sample-news-premium"));
        }

        /// <summary>
        /// The NOTIFY row keeps the colon inside "Hilfe: Bahnhof", so only the fields around the
        /// text split on colons. Rows naming another device show nothing and leave ReceiverID
        /// unset.
        /// </summary>
        [Theory]
        [InlineData("NOTIFY:G7:Hilfe: Bahnhof:250:Max", "Alarm von Max", "Hilfe: Bahnhof (Entfernung: 250)", "Antworten", "Max")]
        [InlineData("PARTNERDEV:{id}:P9:REQUEST", "Partnergerät P9", "Das Gerät bittet um Registrierung als Partnergerät.", "Antworten, Genehmigen, Ablehnen", "P9")]
        [InlineData("PARTNERDEV:{id}:P9:DENY", "Partnergerät P9", "Die Registrierungsanforderung wurde abgelehnt!", "Antworten", "P9")]
        [InlineData("Neue Artikel im Portal", "Nachricht", "Neue Artikel im Portal", "Antworten", null)]
        [InlineData("DIRECTMSG:OTHER-DEVICE:Anna:Hallo", null, null, null, null)]
        [InlineData("PARTNERDEV:OTHER-DEVICE:P9:REQUEST", null, null, null, null)]
        public void PushFormatsAreShownOnlyOnTheDeviceNamedAsReceiver(string push, string title, string text, string actions, string sender)
        {
            string id = AppStarted();

            Device.DeliverPush(push.Replace("{id}", id)).Wait();
            Device.Idle(10);

            // Only ids above 1000 count as push notifications; low ids such as 2 and 3 are used
            // for confirmations and SMS alarms.
            if (title == null)
                Assert.DoesNotContain(Printed("notification"), l => int.Parse(l.Split(" | ")[0]) > 1000);
            else
                Assert.EndsWith(" | " + title + " | " + text + " | " + actions, Notification(title).Line);
            Assert.Equal(sender, Stored("ReceiverID"));
        }

        [Theory]
        [InlineData("Genehmigen", "SUCCESS", "Die Registrierungsanforderung wurde genehmigt", "PregTrue")]
        [InlineData("Ablehnen", "DENY", "Die Registrierungsanforderung wurde abgelehnt!", "PregFalse")]
        public void PartnerRequestIsAnsweredFromTheNotification(string action, string answer, string notice, string service)
        {
            string id = AppStarted();
            Device.DeliverPush("PARTNERDEV:" + id + ":P9:REQUEST").Wait();

            Assert.True(Device.TapNotification(Notification("Partnergerät P9").Id, action));
            Device.Idle(30);

            // Unlike the direct reply, this confirmation is posted with id 2, not the partner
            // notification's id.
            Assert.True(PrintedBeforeStop("[notification] 2 | Gesendet! | " + notice + " | ", service));
            // The answer goes back with the fields swapped: P9 first, then this device.
            Assert.Contains("PARTNERDEV:P9:" + id + ":" + answer, Received(PremiumHost, "sample-news-premium"));
        }

        [Fact]
        public void ReplyWhileOfflineIsNotSentAndDoesNotCrashTheApp()
        {
            string id = AppStarted();
            Device.DeliverPush("DIRECTMSG:" + id + ":Anna:Hallo").Wait();
            Device.SetNetwork(false, false);

            Assert.True(Device.TapNotification(Notification("Nachricht von Anna").Id, "Antworten", "Bin da"));
            Device.Idle(30);

            Assert.Empty(Device.Crashes);
            Assert.DoesNotContain(Printed("notification"), l => l.Contains("Gesendet!"));
        }

        [Fact]
        public void ReplyWithoutTextSendsNothing()
        {
            string id = AppStarted();
            Device.DeliverPush("DIRECTMSG:" + id + ":Anna:Hallo").Wait();

            Assert.True(Device.TapNotification(Notification("Nachricht von Anna").Id, "Antworten"));
            Device.Idle(30);

            Assert.DoesNotContain(Printed("notification"), l => l.Contains("Gesendet!"));
            Assert.DoesNotContain(Received(PremiumHost, "sample-news-premium"), m => m.Contains(id));
        }

        [Fact]
        public void ReceiptIsReportedToTheDebugBus()
        {
            // A fresh number per run, so a report left from an earlier run cannot match.
            string sr = Guid.NewGuid().ToString("N");
            Store(("SRNummer", sr), ("DebugSwitch", "1"));

            Device.DeliverPush("Neue Artikel im Portal").Wait();

            // The listener does not wait for its report, so the backend may get it a moment later.
            Assert.True(WaitFor(() => Received("sample-debug-bus.servicebus.windows.net", "debug").Any(m => m.EndsWith(":" + sr + ": Push Notification empfangen.")), 20));
        }
    }
}
